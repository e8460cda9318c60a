/*
 * Connection state with two implicitly numbered values, with Connected first at zero.
 */
namespace GeneralUtilities {
    public enum MLConnectionState {
        Connected, Disconnected
    };
}

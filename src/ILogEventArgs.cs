/*
 * Contract that requires log event types to supply a string form.
 */
namespace GeneralUtilities {
    public interface ILogEventArgs {
        string ToString();
    }
}

/*
 * Event severity levels, from Nothing at zero up to IOInformation at four.
 */
namespace GeneralUtilities 
{
    public enum EventType {
        Nothing = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        IOInformation = 4
    }
}

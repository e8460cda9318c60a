/*
 * Group kinds, numbered implicitly from zero in the order Solo, Choice, AllForOneMoney,
 * XTimesTheMoney.
 */
namespace GeneralUtilities {
    public enum GroupType {
        Solo, Choice, AllForOneMoney, XTimesTheMoney
    }
}

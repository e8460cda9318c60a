/*
 * Declares ClassMain, whose only member is an empty public constructor.
 */
namespace ClientUtilities
{
    public class ClassMain
    {
        #region Constructors

        public ClassMain()
        {
        }
        #endregion
    }
}

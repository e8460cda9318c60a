/*
 * Declares a factory delegate that takes no arguments and returns a new T.
 */
namespace GeneralUtilities {
    public delegate T AllocationHandler<T>();
}

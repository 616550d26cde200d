/*
 * Reports whether a reference is null, by plain reference comparison.
 */
namespace TellaDor.Services {
    public static class ObjectUtil {
        public static bool IsNotNull(object obj) {
            return obj != null;
        }
    }
}

/*
 * Class with an empty static constructor, an empty instance constructor, an empty Initialize
 * method and a private flag starting false.
 */
using System.Runtime.CompilerServices;

namespace Q.MainExecute.Startup
{
    internal class ModuleInitializer
    {
        /// <summary>
        /// NoInlining keeps each empty method a real call instead of letting the JIT inline it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleInitializer()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ModuleInitializer()
        {
        }

        private static bool initialized = false;
    }
}

// Stand-in for NationalInstruments.Skyline.SkylineUtilities.SystemControl, which no registry
// serves: the maker's process set-up and tear-down. This process needs none.
namespace NationalInstruments.Skyline.SkylineUtilities
{
    /// <summary>
    /// Brackets the life of the process.
    /// </summary>
    public static class SystemControl
    {
        /// <summary>Sets up the process.</summary>
        public static void Initialize()
        {
        }

        /// <summary>Tears down the process.</summary>
        public static void Shutdown()
        {
        }
    }
}

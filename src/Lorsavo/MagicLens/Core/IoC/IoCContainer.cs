using TinyIoC;

namespace Lorsavo.MagicLens.Core.IoC
{
    /// <summary>
    /// Holds the process-wide container. Its BuildUp fills the fields marked with [Inject].
    /// </summary>
    public static class IoCContainer
    {
        public static TinyIoCContainer Instance { get; private set; }

        public static bool IsInitialized
        {
            get { return Instance != null; }
        }

        /// <summary>
        /// Makes the given container (a new one when null) the process-wide container.
        /// </summary>
        public static void Initialize(TinyIoCContainer container)
        {
            Instance = container ?? new TinyIoCContainer();
            Instance.InjectAttributeType = typeof(InjectAttribute);
        }
    }
}

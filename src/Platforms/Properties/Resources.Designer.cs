namespace torneTec.PlatformManagement.Platforms.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("torneTec.PlatformManagement.Platforms.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up the PLATFORM submodule number, a plain integer.
        /// </summary>
        internal static string DS_SUBMODUL
        {
            get { return ResourceManager.GetString("DS_SUBMODUL", resourceCulture); }
        }

        /// <summary>
        /// Looks up the node layout of the platform in the platform tree.
        /// </summary>
        internal static string PlatformNodes
        {
            get { return ResourceManager.GetString("PlatformNodes", resourceCulture); }
        }

        /// <summary>
        /// Looks up the hardware type string, e.g. DS1401.
        /// </summary>
        internal static string PlatformTypeString
        {
            get { return ResourceManager.GetString("PlatformTypeString", resourceCulture); }
        }
    }
}

namespace Upgrader.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static Bitmap background
        {
            get
            {
                object obj = ResourceManager.GetObject("background", resourceCulture);
                return (Bitmap) obj;
            }
        }

        internal static Icon icon16
        {
            get
            {
                object obj = ResourceManager.GetObject("icon16", resourceCulture);
                return (Icon) obj;
            }
        }

        internal static Icon icon32
        {
            get
            {
                object obj = ResourceManager.GetObject("icon32", resourceCulture);
                return (Icon) obj;
            }
        }

        internal static Icon icon48
        {
            get
            {
                object obj = ResourceManager.GetObject("icon48", resourceCulture);
                return (Icon) obj;
            }
        }

        internal static Icon icon64
        {
            get
            {
                object obj = ResourceManager.GetObject("icon64", resourceCulture);
                return (Icon) obj;
            }
        }

        internal static Bitmap logo
        {
            get
            {
                object obj = ResourceManager.GetObject("logo", resourceCulture);
                return (Bitmap) obj;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("Upgrader.Properties.Resources", typeof(Upgrader.Properties.Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        internal static Bitmap zidongshengji
        {
            get
            {
                object obj = ResourceManager.GetObject("zidongshengji", resourceCulture);
                return (Bitmap) obj;
            }
        }
    }
}

// Names the WPF types 008's linked files mention, so they compile on net10.0; no UI runs here, so there is no
// Application (Function.GetThemeDictionarytostring then gives the text's key).
namespace EvriVan.Properties { }
namespace System.Windows.Forms { }
namespace System.Windows.Controls { }
namespace System.Windows.Threading { }

namespace System.Windows
{
    public class Window { }

    public class Application
    {
        public static Application Current => null;
        public object TryFindResource(object key) => null;
    }
}

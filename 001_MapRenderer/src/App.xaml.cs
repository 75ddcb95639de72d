using System.Windows;

namespace MapRenderer
{
    /// <summary>
    /// Application entry point
    /// </summary>
    public partial class App : Application
    {
    }
}

using System.Windows;

namespace PSTInsight
{
    /// <summary>
    /// The PSTInsight application; it starts with the main window.
    /// </summary>
    public partial class App : Application
    {
    }
}

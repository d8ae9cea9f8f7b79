using System.Windows;

namespace EltaTo.AMS.VideoImportUtility2
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
    }
}

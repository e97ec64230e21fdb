using System.Windows;

namespace Konvex2010App
{
    public partial class App : System.Windows.Application
    {
    }
}

using System.Windows;

namespace cyvolio
{
    public partial class App : Application
    {
    }
}

using System.Windows;

namespace FenveZo
{
  public partial class App : Application
  {
  }
}

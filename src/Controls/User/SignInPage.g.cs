// Stands in for the part of SignInPage that the UWP XAML compiler generates from SignInPage.xaml.
// That compiler runs only on Windows: here the markup is not loaded and nothing is drawn.
namespace SeldaLor.Controls.User
{
    internal sealed partial class SignInPage
    {
        private void InitializeComponent()
        {
        }
    }
}

// App.xaml.cs imports TelraNia.Models.EmsManagement; no type of it is used, so the namespace is all there is.
namespace TelraNia.Models.EmsManagement
{
}

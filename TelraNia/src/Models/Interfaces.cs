// SendScenarioPopupViewModel imports TelraNia.Models.Interfaces; no type of it is used, so the namespace is all there is.
namespace TelraNia.Models.Interfaces
{
}

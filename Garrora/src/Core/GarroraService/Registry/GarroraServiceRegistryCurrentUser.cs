/*
 * A settings class with no values of its own, fixed to the current-user registry area.
 */
namespace Core.GarroraService.Registry
{
    public class GarroraServiceRegistryCurrentUser : Core.RegistrySettings.RegistrySettingsBase
    {
        protected override Core.Registry.eRegistryArea AREA()
        {
            return Core.Registry.eRegistryArea.CURRENT_USER;
        }
    }
}

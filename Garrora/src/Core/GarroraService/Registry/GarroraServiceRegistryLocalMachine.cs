/*
 * A settings class with no values of its own, fixed to the local-machine registry area.
 */
namespace Core.GarroraService.Registry
{
    public class GarroraServiceRegistryLocalMachine : Core.RegistrySettings.RegistrySettingsBase
    {
        protected override Core.Registry.eRegistryArea AREA()
        {
            return Core.Registry.eRegistryArea.LOCAL_MACHINE;
        }
    }
}

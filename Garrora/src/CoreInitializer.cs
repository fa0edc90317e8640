namespace Garrora
{
    /// <summary>
    /// Hands Core the program's state: before the database is opened, the flavour the program
    /// says it runs as; once initialisation is done, the flavour Init was given.
    /// </summary>
    public class CoreInitializer
    {
        public void CorePreDBInitializer()
        {
            if (Core.CoreSettings.System.GetMajorFlavourFunc != null)
                Core.Const.CurrentMajorFlavour = Core.CoreSettings.System.GetMajorFlavourFunc();
        }

        public void CorePostDBInitializer()
        {
            FlavourInfo flavour = TContext.Current.ApplicationFlavour;
            if (flavour != null && flavour.Major != Core.eMajorFlavour.NotSet)
                Core.Const.CurrentMajorFlavour = flavour.Major;
        }
    }
}

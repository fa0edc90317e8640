/*
 * Creates two custom print modules from scripts embedded as Base64 text and makes them the default
 * action list print modules. Run calls CreatePrintModule once per module, passing a title, a
 * script and the bound type. CreatePrintModule fills in the module, calls Add and then Update, and
 * returns the module's ID. Run then writes both IDs into the print settings.
 */
namespace Garrora.Data.DatabaseDataManager
{
    using System;

    public class ActionListEquipmentDefaultPrintModules : DataVersionChange
    {
        #region DataVersionChange Members

        /// <summary>
        /// Returns the same constant string on every call, so this change always reports one fixed
        /// identifier.
        /// </summary>
        public override string ChangeHash
        {
            get { return "a0d4e2d8-0c89-4480-925c-f2f31c472e92"; }
        }

        public override string FriendlyDescription
        {
            get { return "Adding equipment actionlist print modules"; }
        }

        public override DataVersionChangeRunResult Run()
        {
            // The equipment module is bound to TEquipment and the action list module to
            // TActionList, so each module is tied to a different type.
            int lEquipALID = CreatePrintModule("EquipmentActionList_Default", EquipmentAL_Script, typeof(TEquipment));
            int lCustomerALModuleID = CreatePrintModule("ActionList_Default", ActionListAL_Script, typeof(TActionList));

            // The settings are written only after both modules have been created, so both IDs are
            // already known at this point.
            Settings.PrintSettings.DEFAULT_ACTIONLIST_EQUIPMENT_MODULE = lEquipALID;
            Settings.PrintSettings.DEFAULT_ACTIONLIST_MODULE = lCustomerALModuleID;

            // The result is OK whenever both creations return without throwing.
            return new DataVersionChangeRunResult { Result = DataVersionChangeRunResult.eResult.OK };
        }
        #endregion

        private int CreatePrintModule(string name, string script, Type type)
        {
            TPrintCustomModule lPrintModule = new TPrintCustomModule();
            // Only the type's short name is stored, so typeof(TEquipment) gives "TEquipment".
            lPrintModule.BindingList = type.Name;
            lPrintModule.ModuleType = ePrintCustomModuleType.EquipmentActionList;
            lPrintModule.ModuleTitle = name;
            // FromBase64String turns the script text into the stored bytes and throws
            // FormatException if the text is not valid Base64.
            lPrintModule.CompressedScript = System.Convert.FromBase64String(script);

            // The ID is read only after Add and Update have both run.
            lPrintModule.Add();
            lPrintModule.Update();

            return lPrintModule.ID;
        }

        /// <summary>
        /// Base64 script text that CreatePrintModule decodes into the equipment module's stored
        /// bytes.
        /// </summary>
        private string EquipmentAL_Script = "1Zhbb9owFMefV6nfYVKfi+okBIgUqaW0GhM3jUjt9jK55BA8ErtzjEr76edLCJfQC1UijSeOjx2fE/t3/na4HLa/e8H1IhUsGXFCRVdA4jl2wz09+TLACfg3fxfkMQEqfl/1pK9NaEho1COp8IO8T3Z0O/6F/Bk+/IGJCNhtzJ4CxvxzpJzTaQri3gzQ9k9tdzh+ajMeAvdvcZyCmoYK4BTHZp5s0hHmMsi2SyU7Fs8x5GMiGCySBzmXao4nOAZfBe+xyRzCPIDJwsS/79LJDFLj2bC/AYlmQpt3JBQzE4ClRBBGg+dH2EhBpiSd2vGDCZw3fg31e0nzUq/xOmGv1Vqv1y2jwlcL7V1xgmNvTF7Aa8qOaxazBffbMZ7Ms3H6af1UWzqzAQHHNH3UC6RyAmoylm9+eTPo7IR+Ixn0qWScapJxP5VMvaxkAlgKz2k0V5u8w6hpBjMymVNIDTLGpyJz/25GhBqnpukBjWTQRtb0z8ag3iZrXsUkMrj08dKkd242gidY9HE693UOMCVLZY0X08zqRpRxUFV2zZIE0zXgIxyqCq2mGpFzeDmit8vRriNdkKi5UZF2zXhXRVnTvVldIjsvTLu5W5nokMrc4kBtyD4M6uVh4K4wOHIK7A9QgA6kwMgy2oZgi4ELtJ8Bq3oG3AoYOOuzEI6XAat0JbBWDGwqgbUDwStC4BSO6P9aCOorCI6bAVS6DlhOq6ADVs043xUC56iEIGfgrI/ncLQMfOKC/g4DyHKLOoBqxvvujaBRPQR2eRA4uRAcMQOt0mUAWY2CDEgCGq/LQGt9FLiVE9As8SjQHGsE8s/prx0QmMSpVwEQAV9UzsNHrofuYcdCgQa5/dZHDoVWgYaDvt330bDy7fxtcnryDw==";
        /// <summary>
        /// Base64 script text that CreatePrintModule decodes into the action list module's stored
        /// bytes.
        /// </summary>
        private string ActionListAL_Script = "1Zbfb9owEMefV6n/Q6U9F+EQJohkiR8ZGhMFtERqt5fJTS6Jh2Mj26h0f/1iOw0/urVrxx76dne++L6++xxisBh9DuLxRmlRLiXleqqhDDzUb5+fvZuTEvAw0VTwGVX6ewgZ2TBdnYwoTynPTRTHu4zqZBpi8+ni9gckOhYTJu5iIfAlMsEsU6BvXIK1v1o7lORuJGQKEk8IU2Cu4RokJ8zdU1+6JBK4PgwZzZG+Z9Dk5DDflLfVXcaNEsIAm+IzkawgbQo4Fa7+zZQnBSgX2bM/Ac0Lbc1rmurCFRCKmvfG92vYkwC2CTbwRWjSON8W9l2VObCt3gkO+v1dvyaCa2z6HQwlJSyI6E8IetXBWDCxkXjESLKq8+zXuGvGUAXrhFgSrta2QUYTcKe4evng4zw8Kv2EGPQqMf6pxMSw1YHf6z309QgL58YFTVYclJuSi5nKEl8XVJs8c80MeF4V9dq1X5N8YUC9CEETylRQnw0Zzd28rsjWib10nZAl0VdErbBVBBndGivaZLU1zbmQYDAfi7IkfEfYkqRmR/7POnRevg7o6XVAdh3Q/jq02mh/I5xbLwXqNFvR9/9pLQ6IMMP4HRDt0wGBGiDeR4WQeixSeKsY+H+BAXoZBnawhyCglgs+B8KHzqtBePTT8CcQvBOC4DUghKASSddG1VtFoXtyFDzPf4SC13LBZ1HonhyFh9jRn5Xzs18=";

    }
}

using System;

namespace Garrora.Data.X {
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class XForeignKey : XAttribute {
        /// <summary>
        /// Describes the join to foreignTable on keyFieldForeignTable = keyFieldThisTable. The join
        /// is LEFT by default, so a missing foreign row leaves the navigation property null, and
        /// reads archived rows as well as active ones unless readOption says otherwise.
        /// </summary>
        public XForeignKey(string foreignTable, string keyFieldForeignTable, string keyFieldThisTable, eXReadOption readOption = eXReadOption.ActiveAndArchived, eXJoinType joinType = eXJoinType.LEFT, string extraSelectForSubSelect = "") : base("",
                                                                    new XForeignKeySpec(foreignTable, keyFieldForeignTable, keyFieldThisTable, readOption, joinType, extraSelectForSubSelect), eXAttributeType.ForeignKey,null,null,"",null,eXPrecachedSpecialType.NONE)
        {
        }
    }
}

/*
 * Asks a caller-supplied callback for a form result and, when that result is an
 * AuxillaryItemAdderModel, saves the given list rows as a new TAuxiliaryData record. The rows
 * become one named GarroraProperty in a PropertyMap, which is serialized to text and stored with
 * the model's description and short code.
 */
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Helpers;
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core
{
    public class LibraryItemCreator
    {
        OnRequestApplicationFormHandler ItemCreatorCallback;

        public LibraryItemCreator(OnRequestApplicationFormHandler callbackHandler)
        {
            ItemCreatorCallback = callbackHandler;
        }

        public delegate bool OnRequestApplicationFormHandler(TableAction action, ref object result);

        public bool AddLibraryItem(TableAction action, List<GarroraListRow> ListRows, TAuxiliaryData.eAuxiliaryDataType LookupType, string PropertyName)
        {
            // The callback may replace this object through the ref parameter; if there is no
            // callback, or it leaves anything other than a model, nothing is stored.
            object result = new object();

            ItemCreatorCallback?.Invoke(action, ref result);

            if (result is AuxillaryItemAdderModel)
            {
                AuxillaryItemAdderModel model = result as AuxillaryItemAdderModel;

                TAuxiliaryData data = new Data.TAuxiliaryData();
                PropertyMap map = new PropertyMap();
                GarroraProperty prop = new GarroraProperty(PropertyName, ListRows);
                map.PropertiesValues.Add(prop);
                string x = PropertyMap.SerializeMap(map);
                data.Data = x;
                data.Description = model.Description;
                data.ShortCode = model.ShortCode;
                data.DataType = LookupType;
                data.Add();
                data.Update();
            }

            // Returns true in every case, and the callback's own return value is ignored.
            return true;
        }


    }
}

/*
 * Reads a JSON file of column names and, for each name, creates a free-text classification and
 * links it to the job sheet table, shown by default.
 */
using System.Collections.Generic;
using System.IO;
using Garrora.Data;

namespace Garrora
{
    public class UFD_Remote_Importer
    {

        public static void Load(string jsonfile)
        {
            // The JSON is expected in the shape {"columns":[{"name":...}]}, matching Import_UDF
            // and ImportColumn below.
            Import_UDF data = Newtonsoft.Json.JsonConvert.DeserializeObject<Import_UDF>(File.ReadAllText(jsonfile));

            // A null result or a missing or empty column list creates nothing.
            if (data != null && data.columns != null && data.columns.Count > 0)
            {

                // Duplicate names are not checked, so each entry creates its own classification.
                foreach (ImportColumn item in data.columns)
                {
                    TClassification classification = new TClassification();
                    classification.Description = item.name;
                    classification.ClassificationType = eClassificationType.Free;
                    classification.FreeType = eClassificationFreeType.Text;
                    classification.Add();
                    classification.Update();

                    // The link row reads classification.ID, so it is built only after the
                    // classification's Add and Update calls.
                    TClassificationTable classificationTable = new TClassificationTable();
                    classificationTable.TableName = eClassificationTableName.JobSheet.ToString();
                    classificationTable.ClassificationID = classification.ID;
                    classificationTable.ShowByDefault = true;
                    classificationTable.Add();
                    classificationTable.Update();
                }



            }

        }
    }
    public class Import_UDF
    {
        public List<ImportColumn> columns { get; set; }

    }

    public class ImportColumn
    {
        public string name { get; set; }
    }
}

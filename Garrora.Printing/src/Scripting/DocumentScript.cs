/*
 * Holds a titled piece of C# script text, plus a starter template whose class has an Execute
 * method that takes a DocumentOutline and returns null.
 */
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
namespace Garrora.Printing.Scripting
{
    public class DocumentScript
    {
        public static string BoilerPlateCode = "\r\nusing Garrora.Printing.Shared.Components;\r\nusing Garrora.Printing.Shared.Entities;\r\n\r\npublic class DocScipt{\r\n    public object Execute(DocumentOutline doc){\r\n\r\nreturn null;\r\n}\r\n}\r\n";


        public string Title { get; set; }  
        public string Code { get; set; }
    }

}

using Garrora.Printing.Shared.Document;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Scripting.CSharp;
using Microsoft.CodeAnalysis.Scripting;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Garrora.Printing.Scripting
{
    public class ScriptRunner
    {
        public DocumentScript Script { get; set; }
        public DocumentOutline Document { get;set; }

        public bool RunOk { get; set; } = true;

        public ScriptRunner(DocumentScript script, DocumentOutline doc)
        {
            Document = doc;
            Script = script;
        }

        public object Run()
        {
            try
            {
                ScriptOptions options = ScriptOptions.Default;
                var myAssembly = typeof(object).Assembly;
                var runtimeAssembly = typeof(System.Linq.Enumerable).Assembly;
                var PrintAssmebly = typeof(DocumentOutline).Assembly;
                var drawAssmebly = typeof(Color).Assembly;

                options = options.AddReferences(myAssembly, runtimeAssembly, PrintAssmebly, drawAssmebly);
                options = options.AddNamespaces("System");
                options = options.AddNamespaces("System.Linq");
                options = options.AddNamespaces("System.Collections.Generic");
                options = options.AddNamespaces("System.Drawing");
                options = options.AddNamespaces("Garrora.Printing.Shared.Document");
                options = options.AddNamespaces("Garrora.Printing.Shared.Entities");
                options = options.AddNamespaces("Garrora.Printing.Shared.Components");


                Microsoft.CodeAnalysis.Scripting.Script scriptWithGlobals =
                CSharpScript.Create(Script.Code, options)
                    .WithGlobalsType(typeof(DocumentOutline));        
             
                scriptWithGlobals.Build();
                return scriptWithGlobals.Run(Document); 
            } catch (Exception)
            {
                RunOk = false;
            }

            return null;

        }

    }
}

/*
 * Compiles and runs a DocumentScript's code with the Roslyn C# scripting API against a
 * DocumentOutline, and returns the script's final value. The runner is built with a script and a
 * document, and then Run is called. Any exception thrown while compiling or running is swallowed,
 * RunOk is set to false and null is returned.
 */
using Garrora.Printing.Shared.Document;
using Microsoft.CodeAnalysis.CSharp.Scripting;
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

        /// <summary>
        /// Starts true and is only set by a failed Run, which sets it to false; Run never sets it
        /// back to true, so one failure leaves it false for later runs on the same instance.
        /// </summary>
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

                // References the assemblies of the core types, LINQ, the printing types and
                // System.Drawing so script code can use their types; the imports below let it name
                // them without using directives.
                options = options.AddReferences(myAssembly, runtimeAssembly, PrintAssmebly, drawAssmebly);
                options = options.AddImports("System");
                options = options.AddImports("System.Linq");
                options = options.AddImports("System.Collections.Generic");
                options = options.AddImports("System.Drawing");
                options = options.AddImports("Garrora.Printing.Shared.Document");
                options = options.AddImports("Garrora.Printing.Shared.Entities");
                options = options.AddImports("Garrora.Printing.Shared.Components");


                // DocumentOutline is the globals type, so the script reads the document's public
                // members by bare name, as if its code were inside that object.
                Microsoft.CodeAnalysis.Scripting.Script scriptWithGlobals =
                CSharpScript.Create(Script.Code, options, typeof(DocumentOutline));
             
                // Compile's diagnostics are not inspected here; a compilation error surfaces as an
                // exception from RunAsync and is caught below.
                scriptWithGlobals.Compile();
                // Blocks on the asynchronous run, so any exception arrives wrapped and is handled
                // by the catch.
                return scriptWithGlobals.RunAsync(Document).Result.ReturnValue; 
            } catch (Exception)
            {
                RunOk = false;
            }

            return null;

        }

    }
}

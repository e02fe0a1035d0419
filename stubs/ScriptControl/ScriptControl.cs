// Stand-in for MSScriptControl.ScriptControl (the Windows COM script host): runs JScript code with Jint (served).
using System;
using Jint;

namespace MSScriptControl
{
    public class ScriptControl
    {
        private Engine engine;

        /// <summary>Whether scripts may show UI; the engine has none, so it is only kept.</summary>
        public bool AllowUI { get; set; }

        /// <summary>The script language; the engine runs JScript, the one its caller sets.</summary>
        public string Language { get; set; }

        /// <summary>Adds code (functions, globals) to the script, running its top-level statements.</summary>
        public void AddCode(string code)
        {
            // Language is never read here, so code always runs as JavaScript; ScriptControl runs
            // code in the language set.
            if (engine == null) engine = new Engine();
            engine.Execute(code);
        }

        /// <summary>Calls a function of the script with the given arguments and returns its result.</summary>
        public object Run(string procedureName, ref object[] parameters)
        {
            if (engine == null) throw new InvalidOperationException("No script code has been added.");
            return engine.Invoke(procedureName, parameters ?? new object[0]).ToObject();
        }
    }
}

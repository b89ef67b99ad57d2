/*
 * Serves as a base class for scripts, exposing host operations as public delegate fields:
 * printing, reading, sleeping, opening and closing a connection, sending APDU strings, setting
 * parameters, and loading or calling other scripts. The fields are to be assigned from outside
 * before subclasses override and invoke Run, since calling an unassigned delegate throws
 * NullReferenceException.
 */
namespace Zalnovel.Tools.Syretia.ScriptRunner
{
    public class IScript
    {
        public delegate void CallFunc(string commandName);
        public delegate string CallScriptFunc(string name, string[] args);
        public delegate void CloseConnectionFunc();
        public delegate void LoadScriptFunc(string path);
        public delegate void OpenConnectionFunc();
        public delegate void PrintFunc(string text);
        public delegate string ReadFunc();
        public delegate string SendApduFunc(string apdu);
        public delegate void SetParamFunc(string name, string val);
        public delegate void SleepFunc(int milliseconds);
        public CallFunc Call;
        public SleepFunc Sleep;
        public PrintFunc Print;
        public ReadFunc Read;
        public SendApduFunc SendApdu;
        public SetParamFunc SetParam;
        public OpenConnectionFunc OpenConnection;
        public CloseConnectionFunc CloseConnection;
        public LoadScriptFunc LoadScript;
        public CallScriptFunc _CallScript;

        /// <summary>
        /// The single-argument overload passes null as args, so the callback must accept a missing
        /// argument array.
        /// </summary>
        protected string CallScript(string name) => _CallScript(name, null);
        protected string CallScript(string name, string[] args) => _CallScript(name, args);

        public virtual void Run()
        {
        }
    }
}

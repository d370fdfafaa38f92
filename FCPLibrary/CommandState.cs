/*
 * Holds one Commad value that callers can read and change; the parameterless constructor leaves it
 * at NONE, the enum's first member.
 */
namespace FCPLibrary
{
    class CommandState
    {
        public enum Commad { NONE, GETLST, GETFIL, SETFIL, CHNFIL, DELFIL, SNDPKA, SNDPKD, CHKSTT, CLSSTT, STARTFCP, DEVEXT, GETLLT, CHKSER}


        private Commad _commad;

        public CommandState()
        { }
        public CommandState(Commad commad)
        {
            _commad = commad;
        }

        public Commad commad { get { return _commad; } set { _commad = value; } }
    }
}

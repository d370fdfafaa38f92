/*
 * Wraps a byte array, copying it on construction and on every read.
 */
namespace FCPLibrary
{
    class CommandToSend
    {
        private byte[] _command;

        public CommandToSend(byte[] command)
        {
            _command = (byte[])command.Clone();
        }

        public byte[] Command { get { return (byte[])_command.Clone(); } }
    }
}

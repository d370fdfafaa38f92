/*
 * Maps the leading bytes of a received buffer to a command. A fixed table of byte patterns is
 * built once, each paired with a CommandState. decode compares the buffer's start against each
 * pattern in table order and reports the matched length through its ref argument. CommandName
 * stores one pattern and keeps its own copy of the bytes.
 */
using System;
using System.Collections.Generic;


namespace FCPLibrary
{
    class CommandDecoder
    {
        /// <summary>
        /// Patterns are kept in insertion order, and decode returns the first one that matches, so
        /// this order decides which entry wins when patterns overlap.
        /// </summary>
        private List<CommandName> list = new List<CommandName>();
        /// <summary>
        /// Length of the shortest pattern; a buffer with fewer bytes than this cannot match any
        /// entry.
        /// </summary>
        private int min;

        public CommandDecoder()
        {
            byte[] _GETLST = { 0x7B, 0x66, 0x46, 0x49, 0x4C, 0x4C, 0x53, 0x54, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.GETLST), _GETLST));

            byte[] _GETLLT = { 0x7B, 0x66, 0x46, 0x49, 0x4C, 0x4C, 0x4C, 0x54, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.GETLLT), _GETLLT));

            byte[] _GETFIL = { 0x7B, 0x66, 0x46, 0x49, 0x4C, 0x53, 0x4E, 0x44, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.GETFIL), _GETFIL));

            byte[] _SETFIL = { 0x7B, 0x66, 0x46, 0x49, 0x4C, 0x52, 0x45, 0x43, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.SETFIL), _SETFIL));

            byte[] _CHGFIL = { 0x7B, 0x66, 0x46, 0x49, 0x4C, 0x43, 0x48, 0x4E, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.CHNFIL), _CHGFIL));

            byte[] _DELFIL = { 0x7B, 0x66, 0x46, 0x49, 0x4C, 0x44, 0x45, 0x4C, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.DELFIL), _DELFIL));

            byte[] _SNDPKA = { 0x7B, 0x66, 0x4E, 0x58, 0x54, 0x50, 0x4B, 0x41, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.SNDPKA), _SNDPKA));

            byte[] _SNDPKD = { 0x7B, 0x66, 0x53, 0x4E, 0x44, 0x50, 0x4B, 0x44, 0x7D };
            list.Add(new CommandName(new CommandState(CommandState.Commad.SNDPKD), _SNDPKD));

            byte[] _STTRES = { 0x7B, 0x66, 0x53, 0x54, 0x54, 0x52, 0x45, 0x53, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.CHKSTT), _STTRES));

            byte[] _CLSSTT = { 0x7B, 0x66, 0x43, 0x4C, 0x53, 0x53, 0x54, 0x54, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.CLSSTT), _CLSSTT));

            byte[] _DEVEXT = { 0x7B, 0x66, 0x44, 0x45, 0x56, 0x45, 0x58, 0x54, 0x7D };
            list.Add(new CommandName(new CommandState(CommandState.Commad.DEVEXT), _DEVEXT));

            byte[] _SERRES = { 0x7B, 0x66, 0x53, 0x45, 0x52, 0x52, 0x45, 0x53, 0x20 };
            list.Add(new CommandName(new CommandState(CommandState.Commad.CHKSER), _SERRES));

            // Seeding from the first entry needs a non-empty table. Every pattern above has nine
            // bytes, so min ends at 9.
            min = list[0].size;
            for(int i=0; i<list.Count; i++)
            {
                if (list[i].size < min) { min = list[i].size; }
            }
        }
        public int getMinCommandLen()
        {
            return min;
        }
        /// <summary>
        /// Only the start of data is compared, so any bytes after the pattern are ignored. size is
        /// written only on a match and is left unchanged when NONE is returned.
        /// </summary>
        public CommandState decode(List<byte> data, ref int size)
        {
            for (int i = 0; i < list.Count; i++)
            {
                bool diff = false;
                // A buffer shorter than the pattern counts as a mismatch, which also keeps data[j]
                // in range.
                if (list[i].size <= data.Count)
                {
                    for (int j = 0; j < list[i].size; j++)
                    {
                        if (list[i].name[j] != data[j])
                        {
                            diff = true;
                            break;
                        }
                    }
                }
                else
                {
                    diff = true;
                }
                if (!diff)
                {
                    size = list[i].size;
                    // Each match on this entry returns the same CommandState instance, so setting
                    // its commad changes the table's entry too.
                    return list[i].state;
                }
            }
            return new CommandState(CommandState.Commad.NONE);
        }
    }

    class CommandName
    {
        public CommandName(CommandState state, byte[] name)
        {
            CommandNameCons(state, name, name.Length);
        }
        /// <summary>
        /// size must not exceed name's length, because decode reads name up to index size - 1.
        /// </summary>
        public CommandName(CommandState state, byte[] name, int size)
        {
            CommandNameCons(state, name, size);
        }
        public void CommandNameCons(CommandState state, byte[] name, int size)
        {
            _state = state;
            // Copying here and in the name getter keeps the stored pattern separate from the
            // caller's array and from any returned array.
            _name = (byte[])name.Clone();
            _size = size;
        }
        public CommandState state { get { return _state; } }
        public byte[] name { get { return (byte[])_name.Clone(); } }
        public int size { get { return _size; } }

        private CommandState _state;
        private byte[] _name;
        private int _size; 
    }


}

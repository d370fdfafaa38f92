/*
 * Keeps the in-memory list of imported files in step with DBManager and with the per-GUID copies
 * on disk. Files from the PC enter through addNewFile, directly or through its replace and rename
 * variants. It copies the source to the internal path and runs a forward translator. Files from
 * the device enter through addDeviceFile, which copies a temp file to the translated path and runs
 * a back-translator. Each file-system and translation step sits in its own try/catch that logs to
 * FCPControler with its own numeric code and then carries on. GUID and name lookups ignore case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static MelleZo.FCPControler;

namespace MelleZo
{
    /// <summary>
    /// A single shared instance is created when the class loads, and the private constructor stops
    /// other code from making another.
    /// </summary>
    class FileManager
    {
        //singleton
        private static FileManager _instance = new FileManager();
        /// <summary>
        /// Holds every file known locally. getLocalList hands out this same list, so callers see it
        /// and can change it directly.
        /// </summary>
        private List<InterialFile> fileList = new List<InterialFile>();
        private FileManager()
        {

        }
        public static FileManager getInstance()
        {
            if (_instance == null)
            {
                _instance = new FileManager();
            }
            return _instance;
        }
        /// <summary>
        /// Replaces the current contents with the given files without touching DBManager or any
        /// file on disk.
        /// </summary>
        public void init(List<InterialFile> fileList)
        {
            this.fileList.Clear();
            this.fileList.AddRange(fileList.ToArray());
        }

        /// <summary>
        /// Linear scan comparing GUIDs while ignoring case, so "ABC" and "abc" count as the same
        /// file.
        /// </summary>
        public bool isGuidOnList(InterialFile file)
        {
            for (int i = 0; i < fileList.Count; i++)
            {
                if (string.Compare(fileList[i].getGuid(), file.getGuid(), true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Imports a file whose content already sits at the temp path for its GUID. Returns false,
        /// with nothing changed, when the GUID is already listed. Otherwise it returns true even if
        /// copying or back-translation failed, because those failures are only logged.
        /// </summary>
        public bool addDeviceFile(InterialFile file)
        {
            if (isGuidOnList(file))
            {
                return false;
            }


            string temp_path = PathManager.tmpFile(file.getGuid());

            // Old internal and translated copies are deleted first because the File.Copy below
            // does not overwrite, and File.Delete does not throw when a file is absent.
            try
            {
                System.IO.File.Delete(PathManager.interialFile(file.getGuid()));
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 11, e);
            }

            try
            {
                System.IO.File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 12, e);
            }


            try
            {
                System.IO.File.Copy(temp_path, PathManager.translatedFile(file.getGuid()));
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 13, e);
            }

            IBackTranslator backtranslator = null;

            try
            {
                // The extension match ignores case, so ".BRF" also selects the simple BRF
                // back-translator.
                if (string.Compare(file.Extension, ".brf", true) == 0)
                {
                    backtranslator = BackTranslatorBuilder.getInstance().GetSimpleBrfBackTranslator(file.getTranslatorID());
                }
                else
                {
                    backtranslator = BackTranslatorBuilder.getInstance().GetBackTranslator(file.getTranslatorID());
                }

                backtranslator.translateFile(file);


            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 0, e);
            }
            // The file is listed and stored in the DB even if back-translation failed.
            fileList.Add(file);
            DBManager.getInstance().add(file);
            // If building the back-translator threw, it is still null here, and the failing close
            // call is caught and logged like any other close failure.
            try
            {
                backtranslator.close();
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 1, e);
            }


            return true;
        }

        /// <summary>
        /// Removes every listed file whose name matches while ignoring case, so several entries can
        /// go in one call.
        /// </summary>
        public void removeFilesWithTheName(string name)
        {
            // Matches are gathered first because removeFile changes fileList, and changing a list
            // inside its own foreach throws InvalidOperationException.
            List<InterialFile> filetoremove = new  List<InterialFile> ();

            foreach (InterialFile file in fileList)
            {
                if (string.Compare(file.Name, name, true) == 0)
                {
                    filetoremove.Add(file);
                }
            }

           foreach(InterialFile file in filetoremove)
           {
                removeFile(file);
           }


        }


        /// <summary>
        /// Replace mode drops all same-named entries, with their DB rows and disk copies, then
        /// imports the file under its own name.
        /// </summary>
        public InterialFile addNewFileRelplace(string path, TranslatorID translatorID)
        {
            string name = Path.GetFileName(path);
            removeFilesWithTheName(name);
            return addNewFile(path, translatorID, "");
        }
        /// <summary>
        /// Rename mode puts the lowest free counter before the extension. For example, "notes.txt"
        /// becomes "notes_1.txt", or "notes_2.txt" if "notes_1.txt" is already listed.
        /// </summary>
        public InterialFile addNewFileWithNewName(string path, TranslatorID translatorID)
        {
            string name = Path.GetFileName(path);
            string namewithoutext = Path.GetFileNameWithoutExtension(name);
            string extenstion = Path.GetExtension(name);
            long nr = 0;
            bool found = false;
            string newname = "";
            // Each counter value gives a different name and the list is finite, so the loop always
            // reaches a free name.
            do
            {
                nr++;
                string newnametemp = namewithoutext + "_" + nr + extenstion;

                if (checkFileNameExist(newnametemp) == false)
                {
                    newname = newnametemp;
                    found = true;

                }

            } while (found == false);


            return addNewFile(path, translatorID, newname);
        }

        /// <summary>
        /// Imports a PC file and returns the new entry. An empty newName keeps the file's own name;
        /// otherwise the entry is created with newName. Whatever fails along the way is logged, and
        /// the entry is still listed, stored in the DB and returned.
        /// </summary>
        public InterialFile addNewFile(string path, TranslatorID translatorID, string newName = "")
        {
            string name = Path.GetFileName(path);



            DateTime lastwrite;
            DateTime creation;



            // If the timestamps cannot be read, both fall back to the current time.
            try
            {
                lastwrite = System.IO.File.GetLastWriteTime(path);
                creation = System.IO.File.GetCreationTime(path);
            }
            catch (Exception e)
            {
                lastwrite = DateTime.Now;
                creation = DateTime.Now;
                FCPControler.getInstance()?.log("FiM", 14, e);
            }


            // The length stays 0 when the file info cannot be read.
            long filelenght = 0;
            try
            {
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(path);
                filelenght = fileinfo.Length;
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 2, e);
            }


            InterialFile file;

            if (newName.Length > 0)
            {
                file = new InterialFile(path, translatorID, creation, lastwrite, filelenght, 1, newName);
            }
            else
            {

                file = new InterialFile(path, translatorID, creation, lastwrite, filelenght, 1);
            }


            // The GUID comes from the new InterialFile and names both the internal and translated
            // paths used below.
            string guid = file.getGuid();

            string interialpath = PathManager.interialFile(guid);
            string translatedpath = PathManager.translatedFile(guid);

            try
            {
                // File.Copy does not overwrite, so an existing internal file for this GUID makes
                // the copy fail with only a log entry.
                System.IO.File.Copy(path, interialpath);
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 3, e);
            }


            ITranslator translator = null;

            try
            {
                // A .brf extension, compared ignoring case, selects the simple BRF translator; any
                // other extension selects the general one for translatorID.
                if (string.Compare(file.Extension, ".brf", true) == 0)
                {

                    translator = TranslatorBuilder.getInstance().getSimpleBrfTranslator(translatorID);

                }
                else
                {
                    translator = TranslatorBuilder.getInstance().getTranslator(translatorID);
                }
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 4, e);
            }

            // The content is translated first, then the name through translateText. If no
            // translator was built, or either call throws, the translated name falls back to a
            // single zero byte.
            try
            {
                translator.translateFile(file);

                byte[] translatedname = translator.translateText(file.Name);
                file.setTranslatedName(translatedname);
            }
            catch (Exception e)
            {
                file.setTranslatedName(new byte[] { 0 });

                FCPControler.getInstance()?.log("FiM", 5, e);
            }


            // The entry is listed and stored in the DB whatever happened above.
            fileList.Add(file);

            DBManager.getInstance().add(file);


            try
            {
                translator.close();
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 15, e);
            }

            return file;
        }

        /// <summary>
        /// Copies the internal copy to the given path. File.Copy does not overwrite, so an existing
        /// target keeps its content and the failure is only logged.
        /// </summary>
        public void saveFile(InterialFile file, string path)
        {
            string interialpath = PathManager.interialFile(file.getGuid());

            try
            {
                System.IO.File.Copy(interialpath, path);
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 6, e);
            }
        }

        /// <summary>
        /// Removes the DB row first, then every list entry whose GUID matches while ignoring case,
        /// then both disk copies.
        /// </summary>
        public void removeFile(InterialFile file)
        {


            string guid = file.getGuid();

            DBManager.getInstance().removeFile(file);

            fileList.RemoveAll(x => string.Compare(x.getGuid(), guid, true) == 0
                 );
            try
            {
                System.IO.File.Delete(PathManager.interialFile(file.getGuid()));
                System.IO.File.Delete(PathManager.translatedFile(file.getGuid()));
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 7, e);
            }
        }


        /// <summary>
        /// Case-insensitive name check, used to detect clashes before import and to find free names
        /// in rename mode.
        /// </summary>
        public bool checkFileNameExist(string name)
        {
            foreach (InterialFile file in fileList)
            {
                if (string.Compare(file.Name, name, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }


        public List<InterialFile> getLocalList()
        {
            return fileList;
        }


        /// <summary>
        /// Copies the internal file to a temp path named after the file's name and returns that
        /// path, even if the copy failed.
        /// </summary>
        public string createTmpFile(InterialFile file)
        {

            string path = PathManager.tmpFile(file.Name);

            try
            {
                // Any earlier temp file with the same name is removed first, since File.Copy does
                // not overwrite.
                System.IO.File.Delete(path);
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 8, e);
            }

            try
            {
                System.IO.File.Copy(PathManager.interialFile(file.getGuid()), path);
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 9, e);
            }

            return path;
        }

        /// <summary>
        /// Deletes the temp copy made by createTmpFile, found again through the same name-based
        /// path.
        /// </summary>
        public void removeTmpFile(InterialFile file)
        {
            string path = PathManager.tmpFile(file.Name);
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception e)
            {
                FCPControler.getInstance()?.log("FiM", 10, e);
            }


        }
    }
}

/*
 * Describes one library reference together with its file path, editability and load state.
 * Identity rests only on LibraryKey and LibraryVersion: Equals compares those two, and GetHashCode
 * sums their hashes. Two instances that differ only in path, status or error therefore still count
 * as equal.
 */
using System;

namespace Zenlavik.Engine
{
    public class LibraryIdentifier
    {
        public string LibraryVersion = "";

        public bool IsRequired = true;

        public LibraryKey LibraryKey;

        public string FullFileName;

        public bool Editable;

        public Guid TargetID = Guid.Empty;

        public ReferenceStatus Status;

        public string Error;

        public override int GetHashCode()
        {
            return this.LibraryKey.GetHashCode() + LibraryVersion.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            LibraryIdentifier check = obj as LibraryIdentifier;
            if (check != null)
            {
                if (check.LibraryKey.Equals(this.LibraryKey) == false)
                {
                    return false;
                }

                if (check.LibraryVersion != this.LibraryVersion)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the status to Missing and builds an error text that quotes FullFileName, so
        /// FullFileName should be set before this is called.
        /// </summary>
        public void SetMissing()
        {
            this.Status = ReferenceStatus.Missing;
            this.Error = $"The library file \"{this.FullFileName}\" was not found";
        }
    }
}

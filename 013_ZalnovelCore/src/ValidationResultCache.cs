/*
 * Keeps one MemoryLoggingStream per file path in a single process-wide instance, so repeated
 * queries reuse the same stream. A stream is flagged for validation when it is first created, and
 * it is also cleared when the file's last write time differs from the recorded one or when the
 * caller forces revalidation.
 */
using System.Collections.Generic;
using System.IO;
using Zalnovel.Model;

namespace Zalnovel.Core
{
    public class ValidationResultCache
    {
        private readonly Dictionary<string, MemoryLoggingStream> FStreams = new Dictionary<string, MemoryLoggingStream>();

        private static readonly ValidationResultCache FCache = new ValidationResultCache();
        public static ValidationResultCache Instance
        {
            get{ return FCache; }
        }


        public MemoryLoggingStream QueryStream(string file, bool revalidate=false)
        {
            var fi = new FileInfo(file);
            MemoryLoggingStream ms;

            // Keys are the path strings exactly as passed, so two different spellings of the same
            // file get separate streams.
            if (FStreams.TryGetValue(file, out ms))
            {
                if (revalidate || ms.LastChangeTime != fi.LastWriteTime)
                {
                    ms.LastChangeTime = fi.LastWriteTime;
                    ms.ValidationRequired = true;
                    ms.Clear();
                }
                return ms;
            }
          
            ms = new MemoryLoggingStream { FileName = file };
            FStreams[file] = ms;
            ms.LastChangeTime = fi.LastWriteTime;
            ms.ValidationRequired = true;
            return ms;
        }
    }
}

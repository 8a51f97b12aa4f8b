using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// What to do after a file failed to copy.
    /// </summary>
    public enum FileCopyAction
    {
        Retry,
        Skip,
        Abort,
    }

    /// <summary>
    /// Copies groups of files (e.g. a data file and its videos) into a folder on a worker thread. The events are
    /// raised through the synchronization context of the thread that started the copy (the UI thread in the program),
    /// one at a time, the copy waiting for each handler.
    /// </summary>
    public class FileCopy
    {
        /// <summary>
        /// 1 MiB; a new buffer is made for each file.
        /// </summary>
        private const int BufferSize = 1 << 20;

        private volatile bool abortRequested;

        /// <summary>
        /// The percentage of all bytes copied so far.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raised as each group starts.
        /// </summary>
        public event EventHandler<ItemProgressEventArgs> ItemProgressChanged;

        /// <summary>
        /// Raised when a file failed (the handler sets UserAction, honoured once it returns), and once at the end:
        /// when all is copied, after Abort (Cancelled), or when the copy stops on an error outside a file's copy
        /// (Cancelled, with that Error). Nothing is raised after the handler chose Abort.
        /// </summary>
        public event EventHandler<FileCopyCompletedEventArgs> Completed;

        /// <summary>
        /// Starts copying each group's files into the folder, replacing files of the same name.
        /// </summary>
        public void CopyFileGroups(List<IEnumerable<string>> groups, string destinationFolder)
        {
            // Without a current context, a plain SynchronizationContext runs Send's callback
            // inline on the worker thread.
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            Task.Run(() =>
            {
                try
                {
                    this.Copy(groups, destinationFolder, context);
                }
                catch (Exception error)
                {
                    // This catches errors outside a file's copy, such as reading the sizes or a
                    // throwing handler. They end the copy as cancelled, with no file name.
                    context.Send(x => this.Completed?.Invoke(this, new FileCopyCompletedEventArgs(error, true, null)), null);
                }
            });
        }

        /// <summary>
        /// Stops the copy; the file being copied is removed and Completed is raised as cancelled.
        /// </summary>
        public void Abort()
        {
            this.abortRequested = true;
        }

        private void Copy(List<IEnumerable<string>> groups, string destinationFolder, SynchronizationContext context)
        {
            // Only files that exist at the start count, each at its size then. A missing file
            // fails later in CopyFile. 50 + 30 + 20 MB make 100 MB.
            long totalBytes = groups.SelectMany(g => g).Where(System.IO.File.Exists).Sum(f => new FileInfo(f).Length);
            long doneBytes = 0;
            int lastPercentage = -1;
            Action<long> reportBytes = bytes =>
            {
                // With no bytes to copy this reports 100. 512 MB done of 2048 MB is 25. An event
                // is sent only when the whole percentage changes.
                int percentage = totalBytes > 0 ? (int)(100 * bytes / totalBytes) : 100;
                if (percentage != lastPercentage)
                {
                    lastPercentage = percentage;
                    context.Send(x => this.ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentage, null)), null);
                }
            };

            for (int g = 0; g < groups.Count; g++)
            {
                ItemProgressEventArgs itemProgress = new ItemProgressEventArgs(g + 1, groups.Count, groups[g]);
                context.Send(x => this.ItemProgressChanged?.Invoke(this, itemProgress), null);
                foreach (string source in groups[g])
                {
                    // Sources with the same file name, even in different groups, go to the same
                    // destination, and the later replaces the earlier.
                    string destination = Path.Combine(destinationFolder, Path.GetFileName(source));
                    for (bool retry = true; retry;)
                    {
                        retry = false;
                        // Progress rolls back to this point when the file fails, and each retry
                        // starts from it.
                        long startBytes = doneBytes;
                        bool created = false;
                        try
                        {
                            // created turns true at the first report, made once both streams are
                            // open. It shows whether the destination was opened (and emptied) by
                            // this attempt.
                            CopyFile(source, destination, copied => { created = true; reportBytes(doneBytes = startBytes + copied); }, () => this.abortRequested);
                        }
                        catch (OperationCanceledException)
                        {
                            // The partial file is removed; the abort check below then raises
                            // Completed as cancelled.
                            System.IO.File.Delete(destination);
                        }
                        catch (Exception error)
                        {
                            // The failed file's bytes leave the total; the next report shows the
                            // rollback.
                            doneBytes = startBytes;
                            FileCopyCompletedEventArgs failed = new FileCopyCompletedEventArgs(error, false, source);
                            context.Send(x => this.Completed?.Invoke(this, failed), null);
                            // If the source or destination never opened, an existing destination
                            // file is left untouched.
                            if (created)
                            {
                                System.IO.File.Delete(destination);
                            }

                            // UserAction defaults to Abort, so with no handler, or one that leaves
                            // it, the copy stops with no further event.
                            if (failed.UserAction == FileCopyAction.Abort)
                            {
                                return;
                            }

                            // Skip moves on to the next file; Retry copies this file again.
                            retry = failed.UserAction == FileCopyAction.Retry;
                        }

                        // This is checked after every attempt, so an Abort during a failure
                        // handler stops before a retry or the next file. A file fully copied
                        // before Abort is kept.
                        if (this.abortRequested)
                        {
                            context.Send(x => this.Completed?.Invoke(this, new FileCopyCompletedEventArgs(null, true, source)), null);
                            return;
                        }
                    }
                }
            }

            context.Send(x => this.Completed?.Invoke(this, new FileCopyCompletedEventArgs(null, false, null)), null);
        }

        /// <summary>
        /// Copies one file in blocks, reporting the bytes copied (none yet once the destination is created) and stopping
        /// with OperationCanceledException when asked.
        /// </summary>
        private static void CopyFile(string source, string destination, Action<long> progress, Func<bool> stop)
        {
            byte[] buffer = new byte[BufferSize];
            using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read))
            using (FileStream output = new FileStream(destination, FileMode.Create, FileAccess.Write))
            {
                long copied = 0;
                int read;
                // This first report marks the destination as created, and for an empty file it is
                // the only one.
                progress(copied);
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // The flag is checked after each read and before writing, so a block read
                    // before Abort is never written.
                    if (stop())
                    {
                        throw new OperationCanceledException();
                    }

                    output.Write(buffer, 0, read);
                    progress(copied += read);
                }
            }
        }
    }

    /// <summary>
    /// The end of a copy, or the failure of one file.
    /// </summary>
    public class FileCopyCompletedEventArgs : EventArgs
    {
        public FileCopyCompletedEventArgs(Exception error, bool cancelled, string fileName)
        {
            this.Error = error;
            this.Cancelled = cancelled;
            this.FileName = fileName;
        }

        /// <summary>
        /// Why the file failed, or why the copy stopped; null at the end of the copy.
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// True when the copy was stopped by Abort.
        /// </summary>
        public bool Cancelled { get; }

        /// <summary>
        /// The file that failed or was being copied when the copy was stopped.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// What to do after a failure; Abort unless the handler chooses otherwise.
        /// </summary>
        public FileCopyAction UserAction { get; set; } = FileCopyAction.Abort;
    }

    /// <summary>
    /// The group of files whose copy starts.
    /// </summary>
    public class ItemProgressEventArgs : EventArgs
    {
        public ItemProgressEventArgs(int processedItemCount, int totalItemCount, object item)
        {
            this.ProcessedItemCount = processedItemCount;
            this.TotalItemCount = totalItemCount;
            this.Item = item;
        }

        /// <summary>
        /// The number of the group, counting from 1.
        /// </summary>
        public int ProcessedItemCount { get; }

        public int TotalItemCount { get; }

        /// <summary>
        /// The group: its files' paths.
        /// </summary>
        public object Item { get; }
    }
}

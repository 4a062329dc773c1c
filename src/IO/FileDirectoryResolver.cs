/*
 * Copies a file to a destination path after first making the path fit. A directory sitting at the
 * target path is deleted recursively, missing parent directories are created, and files blocking a
 * needed parent directory are deleted. Each step reports through a FileDirectoryResolverResult
 * status instead of throwing. CopyFileAndOverwriteDirectory catches exceptions from its helper
 * steps and returns them with a status naming the failed stage. CreatePathAndCopyFile is a
 * checking front end that delegates to it, and it in turn calls EnsureFilePathIsNotDirectory, then
 * CreateDirectoryAndOverwriteFile, then File.Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LANNOLIX.Updater.IO
{
    public class FileDirectoryResolver
    {
        public FileDirectoryResolverResult CreatePathAndCopyFile(string pSourcePath, string pDestPath)
        {
            // A missing source is only a warning here, while the deeper copy method logs it as an
            // error.
            if (!File.Exists(pSourcePath))
            {
                string pMessage = "pSourcePath:" + pSourcePath + " source doesn't exist.";
                Debug.LogWarning(this + "." + nameof(CreatePathAndCopyFile) + "() " + pMessage);

                return new FileDirectoryResolverResult() { status = Status.SourcePathDidNotExist, caughtException = new Exception(pMessage) };
            }

            bool pDestPathIsFile = File.Exists(pDestPath);
            bool pDestPathIsDir = Directory.Exists(pDestPath);

            // Both branches end in the same copy; they differ only in the log message and the
            // parent check below.
            if (pDestPathIsFile || pDestPathIsDir)
            {
                Debug.Log(this + "." + nameof(CreatePathAndCopyFile) + "() " + "direct copy possible");

                return CopyFileAndOverwriteDirectory(pSourcePath, pDestPath);
            }
            else
            {
                DirectoryInfo pDestDirInfo = new DirectoryInfo(pDestPath);
                // A destination with no parent directory is refused with InvalidDirectoryInfo.
                if (pDestDirInfo.Parent == null)
                {
                    DirectoryInfo pSourceDirInfo = new DirectoryInfo(pSourcePath);
                    return new FileDirectoryResolverResult() { status = Status.InvalidDirectoryInfo, caughtException = new Exception("No more parent directories to traverse while trying to copy from " + pSourceDirInfo.FullName + " -> " + pDestDirInfo.FullName) };
                }

                return CopyFileAndOverwriteDirectory(pSourcePath, pDestPath);
            }
        }

        public FileDirectoryResolverResult CopyFileAndOverwriteDirectory(string pSourcePath, string pDestPath)
        {
            // A null or empty source reports SourcePathDidNotExist, while a null or empty
            // destination reports PathNullOrEmpty.
            if (string.IsNullOrEmpty(pSourcePath))
            {
                string pMessage = "pSourcePath:" + pSourcePath + " must be non-null and not empty";
                Debug.LogError(this + "." + nameof(CopyFileAndOverwriteDirectory) + "() " + pMessage);

                return new FileDirectoryResolverResult() { status = Status.SourcePathDidNotExist, caughtException = new Exception(pMessage) };
            }

            if (string.IsNullOrEmpty(pDestPath))
            {
                string pMessage = "pDestPath:" + pDestPath + " must be non-null and not empty";
                Debug.LogError(this + "." + nameof(CopyFileAndOverwriteDirectory) + "() " + pMessage);

                return new FileDirectoryResolverResult() { status = Status.PathNullOrEmpty, caughtException = new Exception(pMessage) };
            }

            // FileInfo.Exists is false for a directory, so a directory given as the source is
            // rejected here too.
            if (!new FileInfo(pSourcePath).Exists)
            {
                string pMessage = "pSourcePath:" + pSourcePath + " does not exist!";
                Debug.LogError(this + "." + nameof(CopyFileAndOverwriteDirectory) + "() " + pMessage);

                return new FileDirectoryResolverResult() { status = Status.SourcePathDidNotExist, caughtException = new Exception(pMessage) };
            }

            try
            {
                // Runs before the parent directories are built: an existing directory at the
                // destination is deleted with all its contents so that a file can take its place.
                EnsureFilePathIsNotDirectory(pDestPath);
            }
            catch (Exception e)
            {
                Debug.LogError(e);

                return new FileDirectoryResolverResult() { status = Status.CouldNotBeDeleted, caughtException = e };
            }

            try
            {
                // Example: for a destination a/b/c.txt this builds a/b, deleting any file named a
                // or b that stands where a missing directory must go. A destination without a
                // parent makes pDestDirInfo null, which is caught below as
                // CouldNotConstructPathToFile.
                DirectoryInfo pDestDirInfo = new DirectoryInfo(pDestPath).Parent;
                FileDirectoryResolverResult pResult = CreateDirectoryAndOverwriteFile(pDestDirInfo.FullName);
                if (pResult.status != Status.Success)
                {
                    return pResult;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);

                return new FileDirectoryResolverResult() { status = Status.CouldNotConstructPathToFile, caughtException = e };
            }

            try
            {
                FileInfo pFileInfo = new FileInfo(pDestPath);
                // The read-only flag is cleared first, because File.Copy cannot overwrite a
                // read-only file.
                if (pFileInfo.Exists)
                {
                    pFileInfo.IsReadOnly = false;
                }
                File.Copy(pSourcePath, pDestPath, overwrite: true);
            }
            catch (Exception e)
            {
                Debug.LogError(e);

                return new FileDirectoryResolverResult() { status = Status.SourcePathCouldNotBeCopied, caughtException = e };
            }

            return new FileDirectoryResolverResult() { status = Status.Success };
        }

        private void EnsureFilePathIsNotDirectory(string pFilePath)
        {
            DirectoryInfo pDirInfo = new DirectoryInfo(pFilePath);
            // Acts only when a directory exists at the path; a file there, or nothing at all, is
            // left alone.
            if (pDirInfo.Exists)
            {
                // NOTE: Destructive operation.
                Directory.Delete(pFilePath, recursive: true);
                // Re-checks after the delete and turns a surviving directory into an exception,
                // which the caller reports as CouldNotBeDeleted.
                if (Directory.Exists(pFilePath))
                {
                    throw new Exception("Tried to delete a directory " + pFilePath + " but failed without throwing an exception");
                }
            }
        }

        public FileDirectoryResolverResult CreateDirectoryAndOverwriteFile(string pDirectoryPath)
        {
            if (string.IsNullOrEmpty(pDirectoryPath))
            {
                string pMessage = "pDirectoryPath:" + pDirectoryPath + " must be non-null and not empty.";
                Debug.LogError(this + "." + nameof(CreateDirectoryAndOverwriteFile) + "() " + pMessage);

                return new FileDirectoryResolverResult() { status = Status.PathNullOrEmpty, caughtException = new Exception(pMessage) };
            }

            // Collects the missing directories from the deepest upward, so popping creates them
            // from the topmost missing one down.
            var pStack = new Stack<DirectoryInfo>();

            // NOTE: Find the first existing path in the directory tree.
            //       After that path, every path that did not exist must be created.
            //       However if the file existed where we need to create a directory, we need to delete that file.
            var pCurrentDirInfo = new DirectoryInfo(pDirectoryPath);
            // Stops at the first directory that exists, or after the root, whose Parent is null.
            while (pCurrentDirInfo != null)
            {
                if (pCurrentDirInfo.Exists)
                {
                    break;
                }
                pStack.Push(pCurrentDirInfo);

                var pFileInfo = new FileInfo(pCurrentDirInfo.FullName);
                // A file at a path that must become a directory is made writable and deleted. If
                // the file is still there afterwards, this throws, and
                // CopyFileAndOverwriteDirectory reports it as CouldNotConstructPathToFile.
                if (pFileInfo.Exists)
                {
                    pFileInfo.IsReadOnly = false;
                    pFileInfo.Delete();

                    if (pFileInfo.Exists)
                    {
                        throw new Exception("Encountered a file " + pFileInfo.FullName + " that we wanted to delete but failed to without throwing an exception.");
                    }
                }

                pCurrentDirInfo = pCurrentDirInfo.Parent;
            }

            while (pStack.Count > 0)
            {
                pCurrentDirInfo = pStack.Pop();
                pCurrentDirInfo.Create();
                // DirectoryInfo caches Exists, so Refresh makes the check below read the current
                // state.
                pCurrentDirInfo.Refresh();

                if (!pCurrentDirInfo.Exists)
                {
                    throw new Exception("Failed to create a path for " + pDirectoryPath + " at directory " + pCurrentDirInfo.FullName + " without throwing an exception");
                }
            }

            // When the directory already exists, the stack stays empty and Success is returned
            // without changes.
            return new FileDirectoryResolverResult() { status = Status.Success };
        }
    }
}

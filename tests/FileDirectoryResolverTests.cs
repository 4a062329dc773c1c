/*
 * Tests FileDirectoryResolver's copy methods against a real temporary folder. xUnit builds a new
 * instance for each test, so every test gets its own folder holding source.txt with the text
 * "new", and Dispose deletes that folder with its contents. The tests check that missing folders
 * get created, that a directory or read-only file in the way gets replaced, and that bad paths
 * return their Status without writing dest.txt.
 */
using System;
using System.IO;
using LANNOLIX.Updater.IO;
using Xunit;

namespace Updater.Tests
{
    public class FileDirectoryResolverTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory adds a random suffix to the name, so no two test instances share
        /// files.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("resolver").FullName;
        private readonly FileDirectoryResolver resolver = new FileDirectoryResolver();
        private readonly string source;

        public FileDirectoryResolverTests()
        {
            source = Path.Combine(folder, "source.txt");
            File.WriteAllText(source, "new");
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void CopyCreatesTheMissingFolders()
        {
            string dest = Path.Combine(folder, "a", "b", "dest.txt");

            Assert.Equal(Status.Success, resolver.CreatePathAndCopyFile(source, dest).status);
            Assert.Equal("new", File.ReadAllText(dest));
        }

        [Fact]
        public void WhatStandsInTheWayIsReplaced()
        {
            string dirWhereFileGoes = Path.Combine(folder, "dest.txt");
            // The nested inner folder makes dest.txt a non-empty directory, so the copy has to
            // remove it recursively before writing the file.
            Directory.CreateDirectory(Path.Combine(dirWhereFileGoes, "inner"));
            string fileWhereFolderGoes = Path.Combine(folder, "blocker");
            File.WriteAllText(fileWhereFolderGoes, "old");
            // The read-only attribute means the resolver must clear that attribute before it can
            // replace blocker with a folder.
            File.SetAttributes(fileWhereFolderGoes, FileAttributes.ReadOnly);

            Assert.Equal(Status.Success, resolver.CreatePathAndCopyFile(source, dirWhereFileGoes).status);
            Assert.Equal("new", File.ReadAllText(dirWhereFileGoes));
            Assert.Equal(Status.Success, resolver.CreatePathAndCopyFile(source, Path.Combine(fileWhereFolderGoes, "dest.txt")).status);
            Assert.Equal("new", File.ReadAllText(Path.Combine(fileWhereFolderGoes, "dest.txt")));
        }

        [Fact]
        public void ErrorPathsReturnTheirStatus()
        {
            FileDirectoryResolverResult missing = resolver.CreatePathAndCopyFile(Path.Combine(folder, "missing.txt"), Path.Combine(folder, "dest.txt"));
            Assert.Equal(Status.SourcePathDidNotExist, missing.status);
            // A missing source reports the exception it caught as well as the status.
            Assert.NotNull(missing.caughtException);
            // An empty source counts as SourcePathDidNotExist, while an empty destination gives
            // PathNullOrEmpty.
            Assert.Equal(Status.SourcePathDidNotExist, resolver.CopyFileAndOverwriteDirectory("", Path.Combine(folder, "dest.txt")).status);
            Assert.Equal(Status.PathNullOrEmpty, resolver.CopyFileAndOverwriteDirectory(source, "").status);
            Assert.Equal(Status.PathNullOrEmpty, resolver.CreateDirectoryAndOverwriteFile("").status);
            // None of the failed calls may leave dest.txt behind.
            Assert.False(File.Exists(Path.Combine(folder, "dest.txt")));
        }
    }
}

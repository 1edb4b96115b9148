/*
 * Converts music folders under a project's resources/music tree into a matching tree under
 * generated, then writes an allMusic.h header in generated/music. GenerateMusic turns the project
 * path into an absolute path and collects the music folder with all its subfolders. It maps each
 * folder to an output folder by swapping the resources prefix for generated, and hands the pair to
 * the one shared VbMusicConverter. The header is written only after the directory loop finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicConverter;
using VbCommon;

namespace MusicPreCompiler
{
    class PreCompiler
    {
        private const string ResourcesDirectoryName = "resources";
        private const string RootMusicDirectoryName = "music";
        private const string GeneratedDirectoryName = "generated";
        private const string HeaderFileName = "allMusic.h";
        /// <summary>
        /// One converter instance, created in the constructor, is reused for every directory
        /// conversion.
        /// </summary>
        private readonly VbMusicConverter _vbMusicConverter;

        public PreCompiler()
        {
            _vbMusicConverter = new VbMusicConverter();
        }

        internal void GenerateMusic(string projectDirectory)
        {
            // An absolute path is needed because GetOutputDirectory strips the resources prefix by
            // text match against the absolute FullName paths that DirectoryInfo returns.
            projectDirectory = Path.GetFullPath(projectDirectory);
            var midiPath = GetMidiPath(projectDirectory);
            // If resources/music does not exist, nothing is converted and no header is written.
            if (Directory.Exists(midiPath))
            {
                var allDirectories = GetAllDirectories(midiPath);
                ProcessAllDirectories(projectDirectory, allDirectories);
                GenerateHeaderFile(projectDirectory);
            }
        }

        private void GenerateHeaderFile(string projectPath)
        {
            var musicPath = Path.Combine(projectPath, GeneratedDirectoryName, RootMusicDirectoryName);
            var allMusicPath = Path.Combine(projectPath, GeneratedDirectoryName, RootMusicDirectoryName, HeaderFileName);
            // HeaderFileUtil receives the generated music folder, the name ALLMUSIC and the
            // header's own file name, and the text it returns overwrites allMusic.h.
            var includeBlock = HeaderFileUtil.GenerateHeaderIncludeFile(musicPath, "ALLMUSIC", HeaderFileName);
            File.WriteAllText(allMusicPath, includeBlock);
        }

        private void ProcessAllDirectories(string projectDirectory, IList<string> allDirectories)
        {
            foreach (var inputDirectory in allDirectories)
            {
                var outputDirectory = GetOutputDirectory(projectDirectory, inputDirectory);
                if (NeedsMusicGeneration(inputDirectory, outputDirectory))
                {
                    PrintStartConvertMessage(inputDirectory);
                    GenerateMusicForDirectory(inputDirectory, outputDirectory);
                }
            }
        }

        private bool NeedsMusicGeneration(string inputDirectory, string outputDirectory)
        {
            return true;
        }

        private IList<string> GetAllDirectories(string path)
        {
            var directoryInfo = new DirectoryInfo(path);
            // Subfolders at any depth are listed first, and the root music folder is appended
            // after them, so the root is processed last.
            var subDirs= directoryInfo.GetDirectories("*", SearchOption.AllDirectories);
            var allDirs = subDirs.Select(x => x.FullName).ToList();
            allDirs.Add(path);
            return allDirs;
        }

        private void GenerateMusicForDirectory(string inputDirectory, string outputDirectory)
        {
            _vbMusicConverter.Convert(inputDirectory, outputDirectory);
        }

        private static string GetOutputDirectory(string projectPath, string inputDirectory)
        {
            string resources = Path.Combine(projectPath, ResourcesDirectoryName);
            // For example, project /p and input /p/resources/music/a give /music/a once
            // /p/resources is removed, then music/a after trimming, so the output is
            // /p/generated/music/a.
            var inputPathFragment = inputDirectory.Replace(resources, "").Trim('\\', '/');
            var outputDirectory = Path.Combine(projectPath, GeneratedDirectoryName, inputPathFragment);
            return outputDirectory;
        }

        private string GetMidiPath(string projectPath)
        {
            return Path.Combine(projectPath, ResourcesDirectoryName, RootMusicDirectoryName);
        }

        private static void PrintStartConvertMessage(string path)
        {
            Console.WriteLine("Converting music files in: " + path);
        }
    }
}

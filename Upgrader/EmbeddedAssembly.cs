/*
 * Loads an assembly stored as a manifest resource of the executing assembly and keeps it in a
 * static map keyed by full name, so Get can return it from an assembly-resolve handler. Load first
 * tries loading straight from the bytes. If that throws, it writes the bytes to the temp folder
 * under the given file name, reusing an existing file whose SHA-1 matches, and loads from that
 * path. Get returns null until Load has succeeded.
 */
namespace Upgrader
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;

    public class EmbeddedAssembly
    {
        /// <summary>
        /// Created lazily by the first Load. Get treats null and empty alike.
        /// </summary>
        private static Dictionary<string, Assembly> assemblies;

        public static void Load(string embeddedResource, string fileName)
        {
            if (assemblies == null)
            {
                assemblies = new Dictionary<string, Assembly>();
            }
            byte[] buffer = null;
            Assembly assembly = null;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            using (Stream stream = executingAssembly.GetManifestResourceStream(embeddedResource))
            {
                if (stream == null)
                {
                    throw new Exception(embeddedResource + " is not found in Embedded Resources.");
                }
                buffer = new byte[(int) stream.Length];
                stream.Read(buffer, 0, (int) stream.Length);
                try
                {
                    assembly = Assembly.Load(buffer);
                    // A second Load of the same assembly makes Add throw, and the empty catch
                    // sends it on to the temp-file path. That path skips the duplicate key.
                    assemblies.Add(assembly.FullName, assembly);
                    return;
                }
                catch
                {
                }
            }
            bool sameFile = false;
            string path = "";
            using (SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider())
            {
                // Both digests become hex strings without dashes and are compared as plain
                // strings.
                string resourceHash = BitConverter.ToString(provider.ComputeHash(buffer)).Replace("-", string.Empty);
                path = Path.GetTempPath() + fileName;
                if (File.Exists(path))
                {
                    byte[] inputBuffer = File.ReadAllBytes(path);
                    string fileHash = BitConverter.ToString(provider.ComputeHash(inputBuffer)).Replace("-", string.Empty);
                    sameFile = resourceHash == fileHash;
                }
            }
            // The temp file is written only when it is missing or its contents differ from the
            // resource.
            if (!sameFile)
            {
                File.WriteAllBytes(path, buffer);
            }
            // If the loaded full name is already a key, the earlier entry is kept.
            assembly = Assembly.LoadFile(path);
            if (!assemblies.ContainsKey(assembly.FullName))
            {
                assemblies.Add(assembly.FullName, assembly);
            }
        }

        public static Assembly Get(string assemblyFullName)
        {
            // Matching is exact on the full display name. A null result lets the runtime's normal
            // resolution failure take place.
            if ((assemblies == null) || (assemblies.Count == 0))
            {
                return null;
            }
            if (assemblies.ContainsKey(assemblyFullName))
            {
                return assemblies[assemblyFullName];
            }
            return null;
        }
    }
}

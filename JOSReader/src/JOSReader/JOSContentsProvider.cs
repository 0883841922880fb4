/*
 * Opens a project package, either a tar archive stored plain or gzip-compressed, or a lone project
 * XML file, and serves file contents as byte arrays. The factory picks the implementation from the
 * location string. The archive reader keeps one seekable stream for its whole lifetime. On each
 * lookup it rewinds that stream and scans the archive twice. Disposing it closes the stream unless
 * the stream was handed in with keepStreamOpen set.
 */
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Xml.XPath;
using System.Linq;
using System.IO.Compression;

namespace JOSReader;

public class JOSContentsProviderCreateException : Exception {
    public JOSContentsProviderCreateException(string message): base(message) {
    }
}

public class JOSContentsProviderFactory: IJOSContentsProviderFactory {
    IJOSContentsProvider IJOSContentsProviderFactory.Create(string location) {
        if (location.StartsWith("sqlite://")) {
            throw new JOSContentsProviderCreateException($"sqlite:// location not supported by {nameof(JOSContentsProviderFactory)}.Create(..) yet.");
        }
        if (Directory.Exists(location)) {
            throw new JOSContentsProviderCreateException($"Directory is not supported by {nameof(JOSContentsProviderFactory)}.Create(..) yet.");
        }
        if (File.Exists(location)) {
            if (location.EndsWith(".gz", StringComparison.InvariantCultureIgnoreCase)) {
                // The .gz test ignores case, so "PROJ.TAR.GZ" also takes this branch. The whole
                // archive is decompressed into memory because each lookup seeks back to the start,
                // which a GZipStream cannot do.
                var gzipStream = new GZipStream(new MemoryStream(File.ReadAllBytes(location), false), CompressionMode.Decompress);
                var decompressed = new MemoryStream();
                gzipStream.CopyTo(decompressed);
                decompressed.Seek(0, SeekOrigin.Begin);
                // keepStreamOpen false hands the in-memory buffer to the provider, which disposes
                // it along with itself.
                return new JOSContentsProviderOnJOSFile(decompressed, false);
            } else {
                return new JOSContentsProviderOnJOSFile(location);
            }
        }
        throw new JOSContentsProviderCreateException($"Cannot open '{location}' in {nameof(JOSContentsProviderFactory)}.Create(..).");
    }
}

public class JOSContentsProviderOnJOSFile : IJOSContentsProvider, IDisposable {
    readonly string _path;
    Stream _stream;
    readonly bool _keepStreamOpen;

    public JOSContentsProviderOnJOSFile(Stream stream, bool keepStreamOpen) {
        _stream = stream;
        _keepStreamOpen = keepStreamOpen;
    }

    public JOSContentsProviderOnJOSFile(string path) {
        _path = path;
        _stream = File.OpenRead(path);
        _keepStreamOpen = false;
    }

    /// <summary>
    /// Returns null for a null stream. Otherwise it copies the stream from its current position
    /// into a new array.
    /// </summary>
    static byte[] CopiedStream(Stream dataStream) {
        if (dataStream == null) {
            return null;
        }
        var memoryStream = new MemoryStream();
        dataStream?.CopyTo(memoryStream);
        return memoryStream.ToArray();
    }

    byte[] IJOSContentsProvider.GetStreamOnRootXml() {
        // The name must equal the stored entry name exactly. The loop body returns on the first
        // yielded entry, so its data is read before the iterator resumes and disposes its
        // TarReader.
        foreach (var fileItem in FindFileItemInTwoPasses((te) => te.Name == "project.xml")) {
            return CopiedStream(fileItem.DataStream);
        }
        return null;
    }

    byte[] IJOSContentsProvider.GetStreamNamedItem(string name) {
        foreach (var fileItem in FindFileItemInTwoPasses((te) => te.Name == name)) {
            return CopiedStream(fileItem.DataStream);
        }
        return null;
    }

    /// <summary>
    /// Yields at most one entry: the first regular file, in archive order, that the predicate
    /// accepts. Pass one reads headers without copying data and records that entry's zero-based
    /// index, counting every entry including directories. Pass two counts the same way and copies
    /// data only at that index, so the yielded entry owns its data. For example, with entries dir/,
    /// a.xml and project.xml, pass one stores 2.
    /// </summary>
    private IEnumerable<TarEntry> FindFileItemInTwoPasses(Func<TarEntry, bool> predicate) {
        int? foundIndex = default;
        for (var secondPass = 0; secondPass <= 1; secondPass++) {
            _stream.Seek(0, SeekOrigin.Begin);
            using var tr = new TarReader(_stream, leaveOpen: true);
            {
                TarEntry entry;
                if (secondPass == 0) {
                    int index = -1;
                    while ((entry = tr.GetNextEntry(copyData: false)) != default) {
                        ++index;
                        if (entry.EntryType == TarEntryType.RegularFile && predicate(entry)) {
                            foundIndex = index;
                            break;
                        }
                    }
                }

                if (secondPass == 1) {
                    if (!foundIndex.HasValue) {
                        // When nothing matched, nothing is yielded and the callers return null.
                        yield break;
                    }
                    int index2 = 0;
                    while ((entry = tr.GetNextEntry(copyData: index2 == foundIndex)) != null) {
                        if (index2 == foundIndex) {
                            yield return entry;
                            yield break;
                        }
                        ++index2;
                    }
                }

            }
        }
        yield break;
    }

    #region IDisposable

    bool disposedValue;

    /// <summary>
    /// disposedValue is set only when disposing is true. With keepStreamOpen set, the stream stays
    /// with the caller, who closes it.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!disposedValue) {
            if (disposing) {
                if (!_keepStreamOpen) {
                    _stream?.Dispose();
                    _stream = null;
                }

                disposedValue = true;
            }
        }
    }

    public void Dispose() {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}

public class JOSContentsProviderOnProjectXml(string projectXmlPath) : IJOSContentsProvider {
    readonly string _projectXmlPath = projectXmlPath;

    byte[] IJOSContentsProvider.GetStreamNamedItem(string name) {
        throw new NotSupportedException($"Named items are not supported by {nameof(JOSContentsProviderOnProjectXml)}.");
    }

    /// <summary>
    /// Rereads the whole file on every call, so changes made to it between calls are seen.
    /// </summary>
    byte[] IJOSContentsProvider.GetStreamOnRootXml() {
        using var istream = File.OpenRead(_projectXmlPath);
        using var ms = new MemoryStream();
        istream.CopyTo(ms);
        return ms.ToArray();
    }
}

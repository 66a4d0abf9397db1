/*
 * Copies the rest of source into destination in 4096-byte chunks until Read returns 0; neither
 * stream is flushed, rewound or closed.
 */
using System.IO;

namespace Drasazo.Applicare.DotNetAgent.Core
{
  public class StreamUtils
  {
    public static void Copy(Stream source, Stream destination)
    {
      var buffer = new byte[4096];
      int read;
      while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
        destination.Write(buffer, 0, read);
    }
  }
}

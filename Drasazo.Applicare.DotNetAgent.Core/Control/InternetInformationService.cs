/*
 * Base for controlling a service: subclasses supply start, stop and environment changes, and
 * Restart stops then starts, so Start is skipped if Stop throws.
 */
using System.Collections.Specialized;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    public abstract class InternetInformationService
    {
        public abstract void Start();

        public abstract void Stop();

        public void Restart()
        {
            Stop();
            Start();
        }

        public abstract void AppendEnvironmentVariables(StringDictionary variables);

        public abstract void RemoveEnvironmentVariables(StringDictionary variables);
    }
}

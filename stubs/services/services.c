/* Stand-in for the Windows service manager process (services.exe): the web server activation
 * looks for a process named "services". Mono names a process after its executable file (not
 * argv[0]), so this is a program built to a file named "services" that only waits until killed.
 *   built by the core's build to stubs/services/bin/services (bin/ is git-ignored)
 *   stubs/services/bin/services &
 */
#include <unistd.h>

int main(void)
{
	for (;;)
		pause();
}

/* Stand-in for the Windows Kernel32 console control API (SetConsoleCtrlHandler) under Mono on Linux:
 * SIGINT is delivered as CTRL_C_EVENT and SIGTERM as CTRL_CLOSE_EVENT to the registered handlers.
 * The signal handler only posts a semaphore; a waiter thread starts a short-lived thread per signal,
 * which calls the handlers, newest first, until one returns nonzero. As on Windows, the process
 * carries on after a handled Ctrl+C, ends after a close event's handlers return, and gets the
 * default action again once no handler is left. Built by the 002 csproj into libKernel32.so. */
#include <pthread.h>
#include <semaphore.h>
#include <signal.h>
#include <string.h>

#define CTRL_C_EVENT 0
#define CTRL_CLOSE_EVENT 2
#define MAX_HANDLERS 16

typedef int (*HandlerRoutine)(int ctrlType);

static HandlerRoutine handlers[MAX_HANDLERS];
static int count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static sem_t posted;
static volatile sig_atomic_t pending[2];
static int installed, started;
static const int signals[2] = { SIGINT, SIGTERM };

static void on_signal(int sig)
{
	__sync_fetch_and_add(&pending[sig == SIGTERM], 1);
	sem_post(&posted);
}

static void set_actions(int install)
{
	struct sigaction sa;
	int i;

	memset(&sa, 0, sizeof sa);
	sa.sa_handler = on_signal;
	sa.sa_flags = SA_RESTART;
	for (i = 0; i < 2; i++)
		if (install)
			sigaction(signals[i], &sa, NULL);
		else
			signal(signals[i], SIG_DFL);
	installed = install;
}

static void end_by(int sig)
{
	signal(sig, SIG_DFL);
	raise(sig);
}

static void *deliver(void *arg)
{
	int i = (int)(long)arg, n, handled = 0;
	HandlerRoutine copy[MAX_HANDLERS];

	pthread_mutex_lock(&lock);
	n = count;
	memcpy(copy, handlers, sizeof copy);
	pthread_mutex_unlock(&lock);
	while (n > 0 && !handled)
		handled = copy[--n](i ? CTRL_CLOSE_EVENT : CTRL_C_EVENT);
	if (i || !handled)
		end_by(signals[i]);
	return NULL;
}

static void *wait_signals(void *arg)
{
	pthread_t t;
	int i;

	for (;;) {
		while (sem_wait(&posted) != 0)
			;
		for (i = 0; i < 2; i++)
			if (pending[i] > 0) {
				__sync_fetch_and_sub(&pending[i], 1);
				pthread_create(&t, NULL, deliver, (void *)(long)i);
				pthread_detach(t);
				break;
			}
	}
	return arg;
}

int SetConsoleCtrlHandler(HandlerRoutine handler, int add)
{
	pthread_t t;
	int i, found = 0;

	pthread_mutex_lock(&lock);
	if (!started) {
		sem_init(&posted, 0, 0);
		pthread_create(&t, NULL, wait_signals, NULL);
		pthread_detach(t);
		started = 1;
	}
	if (add && count < MAX_HANDLERS) {
		handlers[count++] = handler;
		found = 1;
	}
	for (i = count - 1; !add && i >= 0 && !found; i--)
		if (handlers[i] == handler) {
			memmove(&handlers[i], &handlers[i + 1], (count - i - 1) * sizeof handler);
			count--;
			found = 1;
		}
	if ((count > 0) != installed)
		set_actions(count > 0);
	pthread_mutex_unlock(&lock);
	return found;
}

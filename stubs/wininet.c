/* Stand-in for Windows' wininet.dll: answers 1 when a TCP connection to the URL's host and port opens. */
#include <netdb.h>
#include <stdio.h>
#include <sys/socket.h>
#include <unistd.h>

int InternetCheckConnection(const char *url, int flags, int reserved)
{
	char host[256], port[8] = "80";
	struct addrinfo *ai;
	if (sscanf(url, "%*[^:]://%255[^:/]:%7[0-9]", host, port) < 1 || getaddrinfo(host, port, NULL, &ai))
	{
		return 0;
	}
	int s = socket(ai->ai_family, SOCK_STREAM, 0);
	int ok = connect(s, ai->ai_addr, ai->ai_addrlen) == 0;
	close(s);
	freeaddrinfo(ai);
	return ok;
}

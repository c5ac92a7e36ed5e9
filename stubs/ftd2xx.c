/* Stand-in for the FTDI D2XX driver library (libftd2xx.so), which is not here: FT_Open connects to the device
   stand-in on loopback TCP (port FTD2XX_STUB_PORT, default 50000), so the program's USB path talks to it as to a
   device behind a USB serial cable. Only the calls the program makes. A link the device dropped (a restart) is
   opened again on the next write, as the cable stays plugged in.
   Built by src/Service_TEC_1089.csproj off Windows: gcc -shared -fPIC -o libftd2xx.so ftd2xx.c */
#include <stdlib.h>
#include <unistd.h>
#include <poll.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <arpa/inet.h>

enum { FT_OK = 0, FT_DEVICE_NOT_FOUND = 2, FT_IO_ERROR = 4 };

typedef struct { int fd; unsigned timeout; } Port;

static int stub_connect(void)
{
    const char *env = getenv("FTD2XX_STUB_PORT");
    struct sockaddr_in address = { 0 };
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    address.sin_family = AF_INET;
    address.sin_port = htons(env ? atoi(env) : 50000);
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (fd >= 0 && connect(fd, (struct sockaddr *)&address, sizeof address) == 0)
        return fd;
    if (fd >= 0)
        close(fd);
    return -1;
}

/* Closes the link when the device has dropped it. */
static void check_link(Port *p)
{
    struct pollfd pf = { p->fd, POLLIN, 0 };
    char c;
    if (p->fd >= 0 && poll(&pf, 1, 0) > 0 && recv(p->fd, &c, 1, MSG_PEEK) <= 0) {
        close(p->fd);
        p->fd = -1;
    }
}

unsigned FT_Open(int device, void **handle)
{
    int fd = device == 0 ? stub_connect() : -1;
    Port *p;
    if (fd < 0)
        return FT_DEVICE_NOT_FOUND;
    p = malloc(sizeof *p);
    p->fd = fd;
    p->timeout = 300;
    *handle = p;
    return FT_OK;
}

unsigned FT_SetBaudRate(void *handle, unsigned baud)
{
    return FT_OK;
}

unsigned FT_SetTimeouts(void *handle, unsigned read_timeout, unsigned write_timeout)
{
    ((Port *)handle)->timeout = read_timeout;
    return FT_OK;
}

unsigned FT_Write(void *handle, void *buffer, unsigned length, unsigned *written)
{
    Port *p = handle;
    *written = 0;
    check_link(p);
    if (p->fd < 0)
        p->fd = stub_connect();
    if (p->fd < 0 || send(p->fd, buffer, length, MSG_NOSIGNAL) != (ssize_t)length)
        return FT_IO_ERROR;
    *written = length;
    return FT_OK;
}

/* Reads up to length bytes, waiting at most the read timeout for each. */
unsigned FT_Read(void *handle, void *buffer, unsigned length, unsigned *read)
{
    Port *p = handle;
    *read = 0;
    while (*read < length && p->fd >= 0) {
        struct pollfd pf = { p->fd, POLLIN, 0 };
        ssize_t n;
        if (poll(&pf, 1, (int)p->timeout) <= 0)
            break;
        n = recv(p->fd, (char *)buffer + *read, length - *read, 0);
        if (n <= 0) {
            close(p->fd);
            p->fd = -1;
            return FT_IO_ERROR;
        }
        *read += (unsigned)n;
    }
    return FT_OK;
}

unsigned FT_ResetPort(void *handle)
{
    return FT_OK;
}

unsigned FT_Close(void *handle)
{
    Port *p = handle;
    if (p->fd >= 0)
        close(p->fd);
    free(p);
    return FT_OK;
}

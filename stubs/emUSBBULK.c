/*
 * Stand-in for the emUSBBULK USB bulk driver (libemUSBBULK.so, loaded by Mono for
 * [DllImport("emUSBBULK.dll")]), with the four calls that the updater makes. There is no USB here:
 * each running pump stand-in (pump.c) offers a Unix socket in /tmp/emUSBBULK named by its
 * vendor id, product id and number (1FE9_0200_0), and device Id is the Id-th live one by name.
 * A bulk write is one connection: the bytes, then the count that the pump took.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define DEVICE_DIR "/tmp/emUSBBULK"

static uint16_t vendor_id, product_id;

/* Connects to device id and returns the socket; with id -1, returns how many devices there are. */
static int device(int id)
{
    struct dirent **names;
    char prefix[16];
    int n, i, found = 0, fd = -1;

    snprintf(prefix, sizeof prefix, "%04X_%04X_", vendor_id, product_id);
    n = scandir(DEVICE_DIR, &names, NULL, alphasort);
    for (i = 0; i < n; i++) {
        if (fd < 0 && strncmp(names[i]->d_name, prefix, strlen(prefix)) == 0) {
            struct sockaddr_un address = { AF_UNIX };
            int s = socket(AF_UNIX, SOCK_STREAM, 0);

            snprintf(address.sun_path, sizeof address.sun_path, DEVICE_DIR "/%.80s", names[i]->d_name);
            if (connect(s, (struct sockaddr *)&address, sizeof address) == 0 && found++ == id)
                fd = s;
            else
                close(s);
        }
        free(names[i]);
    }
    if (n >= 0)
        free(names);
    return id < 0 ? found : fd;
}

void USBBULK_SetUSBId(uint16_t vid, uint16_t pid)
{
    vendor_id = vid;
    product_id = pid;
}

int32_t USBBULK_GetNumAvailableDevices(void)
{
    return device(-1);
}

int USBBULK_Open(void)
{
    return device(-1) > 0;
}

int32_t USBBULK_WriteEx(uint32_t id, const unsigned char *buffer, int32_t count)
{
    int32_t done = 0, taken = -1;
    int fd = device((int)id);

    if (fd < 0)
        return -1;
    while (done < count) {
        ssize_t n = write(fd, buffer + done, count - done);
        if (n <= 0)
            break;
        done += n;
    }
    shutdown(fd, SHUT_WR);
    if (read(fd, &taken, sizeof taken) != sizeof taken)
        taken = -1;
    close(fd);
    return taken;
}

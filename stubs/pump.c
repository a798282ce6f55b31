/*
 * Stand-in for a pump in update mode (see README). Usage: pump N FLASHFILE
 * Its serial port is a pty linked as /dev/ttyUSB<N>; its USB bulk endpoint is the socket
 * /tmp/emUSBBULK/1FE9_0200_<N>, written through the emUSBBULK stand-in. Each time the port is
 * opened it greets with the update-mode banner every 100 ms until a byte comes. Commands, each
 * answered by one status byte:
 *   'R'                  reset: start a new download, dropping the kept blocks
 *   'D' length address   (4 bytes each, little-endian) announce a block of at most 4096 bytes;
 *                        its bulk data follows, and one more status byte says if it matched
 *   'W'                  write flash: the kept blocks go to FLASHFILE, each at its address
 *   'B'                  reboot: start over in update mode
 * A carriage return or line feed answers the banner and gets no reply; anything else is refused.
 */
#define _XOPEN_SOURCE 700
#define _DEFAULT_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define BANNER "ZALDERIX Update\r"
#define BLOCK_MAX 4096
#define DEVICE_DIR "/tmp/emUSBBULK"

/* The status bytes, as PumpCmd.ReturnCodes names them. */
enum { CMD_SUCCESS, CMD_UNKNOWN, CMD_BAD_LENGTH, CMD_BAD_DATA };

struct block {
    uint32_t address, length;
    unsigned char data[BLOCK_MAX];
};

static int port, bulk;
static char port_link[64], bulk_path[108];
static const char *flash_file;
static struct block *blocks;
static size_t block_count;
static int pending; /* a block announced, its bulk data not yet come */
static uint32_t pending_address, pending_length;

static void quit(int signal_number)
{
    (void)signal_number;
    unlink(port_link);
    unlink(bulk_path);
    _exit(0);
}

static long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

static void reply(unsigned char status)
{
    if (write(port, &status, 1) != 1)
        perror("pump: reply");
}

static void drop_blocks(void)
{
    free(blocks);
    blocks = NULL;
    block_count = 0;
    pending = 0;
}

static uint32_t little_endian(const unsigned char *b)
{
    return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24;
}

/* Reads count bytes from the port, waiting at most a second for each part. */
static int read_port(unsigned char *buffer, size_t count)
{
    struct pollfd p = { port, POLLIN, 0 };
    size_t done = 0;

    while (done < count && poll(&p, 1, 1000) == 1 && !(p.revents & POLLHUP)) {
        ssize_t n = read(port, buffer + done, count - done);
        if (n <= 0)
            return 0;
        done += n;
    }
    return done == count;
}

static unsigned char write_flash(void)
{
    size_t i;
    int fd = open(flash_file, O_WRONLY | O_CREAT | O_TRUNC, 0644);

    if (fd < 0) {
        perror(flash_file);
        return CMD_BAD_DATA;
    }
    for (i = 0; i < block_count; i++)
        if (pwrite(fd, blocks[i].data, blocks[i].length, blocks[i].address) != (ssize_t)blocks[i].length)
            perror(flash_file);
    close(fd);
    return CMD_SUCCESS;
}

/* Handles one command from the port; returns 1 for a reboot. */
static int command(void)
{
    unsigned char c, header[8];

    if (read(port, &c, 1) != 1)
        return 0;
    switch (c) {
    case '\r':
    case '\n':
        return 0;
    case 'R':
        drop_blocks();
        reply(CMD_SUCCESS);
        return 0;
    case 'D':
        if (!read_port(header, sizeof header)) {
            reply(CMD_BAD_LENGTH);
            return 0;
        }
        pending_length = little_endian(header);
        pending_address = little_endian(header + 4);
        pending = pending_length > 0 && pending_length <= BLOCK_MAX;
        reply(pending ? CMD_SUCCESS : CMD_BAD_LENGTH);
        return 0;
    case 'W':
        reply(write_flash());
        return 0;
    case 'B':
        drop_blocks();
        reply(CMD_SUCCESS);
        return 1;
    default:
        reply(CMD_UNKNOWN);
        return 0;
    }
}

/* Takes one bulk transfer: all bytes up to the end of the connection. */
static void bulk_transfer(void)
{
    unsigned char buffer[BLOCK_MAX], spill[BLOCK_MAX];
    size_t count = 0;
    ssize_t n;
    int32_t taken = 0;
    int s = accept(bulk, NULL, NULL);

    if (s < 0)
        return;
    while ((n = read(s, count < BLOCK_MAX ? buffer + count : spill,
                     count < BLOCK_MAX ? BLOCK_MAX - count : BLOCK_MAX)) > 0)
        count += n;
    /* An empty transfer is the driver counting its devices. */
    if (count > 0 && pending) {
        taken = (int32_t)count;
        pending = 0;
        if (count == pending_length) {
            blocks = realloc(blocks, (block_count + 1) * sizeof *blocks);
            blocks[block_count].address = pending_address;
            blocks[block_count].length = pending_length;
            memcpy(blocks[block_count++].data, buffer, count);
            reply(CMD_SUCCESS);
        } else {
            reply(CMD_BAD_DATA);
        }
    }
    send(s, &taken, sizeof taken, MSG_NOSIGNAL); /* a count's connection is already gone */
    close(s);
}

int main(int argc, char **argv)
{
    struct termios raw;
    struct sockaddr_un address = { AF_UNIX };
    int opened = 0, greeting = 0;
    long next_greeting = 0;

    if (argc != 3) {
        fprintf(stderr, "usage: pump N FLASHFILE\n");
        return 2;
    }
    flash_file = argv[2];
    signal(SIGPIPE, SIG_IGN);
    signal(SIGTERM, quit);
    signal(SIGINT, quit);

    port = posix_openpt(O_RDWR | O_NOCTTY);
    if (port < 0 || grantpt(port) || unlockpt(port) || tcgetattr(port, &raw)) {
        perror("pump: pty");
        return 1;
    }
    cfmakeraw(&raw);
    tcsetattr(port, TCSANOW, &raw);
    snprintf(port_link, sizeof port_link, "/dev/ttyUSB%s", argv[1]);
    unlink(port_link);
    if (symlink(ptsname(port), port_link)) {
        perror(port_link);
        return 1;
    }

    mkdir(DEVICE_DIR, 0777);
    snprintf(bulk_path, sizeof bulk_path, DEVICE_DIR "/1FE9_0200_%s", argv[1]);
    strcpy(address.sun_path, bulk_path);
    unlink(bulk_path);
    bulk = socket(AF_UNIX, SOCK_STREAM, 0);
    if (bind(bulk, (struct sockaddr *)&address, sizeof address) || listen(bulk, 8)) {
        perror(bulk_path);
        quit(0);
    }
    printf("pump %s: port %s, flash file %s\n", argv[1], port_link, flash_file);
    fflush(stdout);

    for (;;) {
        struct pollfd p[2] = { { port, POLLIN, 0 }, { bulk, POLLIN, 0 } };

        poll(p, 2, 10);
        if (p[0].revents & POLLHUP) {
            /* No one has the port open. */
            opened = greeting = 0;
            if (!(p[1].revents & POLLIN))
                usleep(10000);
        } else {
            if (!opened) {
                opened = greeting = 1;
                next_greeting = now_ms() + 100;
            }
            if (p[0].revents & POLLIN) {
                greeting = 0;
                if (command())
                    opened = 0;
            } else if (greeting && now_ms() >= next_greeting) {
                if (write(port, BANNER, strlen(BANNER)) < 0)
                    perror("pump: banner");
                next_greeting += 100;
            }
        }
        if (p[1].revents & POLLIN)
            bulk_transfer();
    }
}

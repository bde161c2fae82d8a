/*
 * Stand-in for the vendor's native file transfer libraries UDTClient.dll and MsTCPClient.dll (this file built with
 * -DMSTCP): only the exports that SollaNo.Client imports. A transfer copies the file to or from the stand-in
 * TRUexchange server's storage folder for its package ($TRUEXCHANGE_STORAGE, else $TMPDIR/TRUexchangeServer, else
 * /tmp/TRUexchangeServer), recovering an encrypted package id through the client's decrypt callback and reporting
 * progress through its callback and an error through its notify callback; Ping says whether server:port accepts a TCP connection. Strings cross as UTF-16.
 */
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <uchar.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* SollaNo.Client.TransferResult */
enum { E_OK, E_GENERIC, E_CANCEL, E_UNAUTHORIZE, E_FILE_NOT_EXIST, E_FILE_NOT_VALID, E_MS_PING, E_MS_INVALID_SUB };
enum { LOG_ERROR, LOG_INFO, LOG_DEBUG };

typedef void (*callback_t)(int64_t total, int64_t exchanged, const char16_t *packageID, const char16_t *filename);
typedef void (*notify_t)(int code, const char16_t *what, const char16_t *packageID, const char16_t *filename);
typedef char16_t *(*crypt_t)(const char16_t *data);
typedef void (*log_t)(int level, const char16_t *log);

struct client {
    int used, upload, encrypted;
    volatile int cancelled;
    char *server, *package, *file, *target;
    int port;
    callback_t callback;
    notify_t notify;
    crypt_t decrypt;
};

#define MAX_CLIENTS 256
static struct client clients[MAX_CLIENTS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static log_t logger;

static char *to_utf8(const char16_t *s)
{
    if (!s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800) {
            *o++ = (char)(0xC0 | c >> 6);
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | c >> 12);
            *o++ = (char)(0x80 | (c >> 6 & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | c >> 18);
            *o++ = (char)(0x80 | (c >> 12 & 0x3F));
            *o++ = (char)(0x80 | (c >> 6 & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = 0;
    return out;
}

static char16_t *to_utf16(const char *s)
{
    size_t n = strlen(s);
    char16_t *out = malloc((n + 1) * sizeof(char16_t)), *o = out;
    while (*s) {
        unsigned char b = (unsigned char)*s;
        uint32_t c;
        int extra = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
        c = extra == 0 ? b : b & (0x3F >> extra);
        s++;
        while (extra-- > 0 && (*s & 0xC0) == 0x80)
            c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000) {
            *o++ = (char16_t)(0xD800 + ((c - 0x10000) >> 10));
            *o++ = (char16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else
            *o++ = (char16_t)c;
    }
    *o = 0;
    return out;
}

static void log_line(int level, const char *text)
{
    if (logger) {
        char16_t *line = to_utf16(text);
        logger(level, line);
        free(line);
    }
}

static struct client *get(int id)
{
    return id >= 0 && id < MAX_CLIENTS && clients[id].used ? &clients[id] : NULL;
}

static const char *storage(void)
{
    static char path[4096];
    const char *root = getenv("TRUEXCHANGE_STORAGE");
    if (root)
        return root;
    const char *tmp = getenv("TMPDIR");
    snprintf(path, sizeof path, "%s/TRUexchangeServer", tmp && *tmp ? tmp : "/tmp");
    return path;
}

static const char *base_name(const char *path)
{
    const char *name = path;
    for (const char *p = path; *p; p++)
        if (*p == '/' || *p == '\\')
            name = p + 1;
    return name;
}

EXPORT int InitNetLibrary(void) { return E_OK; }

EXPORT void SetLog(log_t log) { logger = log; }

EXPORT int CreateClient(void)
{
    pthread_mutex_lock(&lock);
    int id = 0;
    while (id < MAX_CLIENTS && clients[id].used)
        id++;
    if (id < MAX_CLIENTS) {
        memset(&clients[id], 0, sizeof clients[id]);
        clients[id].used = 1;
    } else
        id = -1;
    pthread_mutex_unlock(&lock);
    return id;
}

EXPORT int DeleteClient(int id)
{
    struct client *c = get(id);
    if (!c)
        return E_GENERIC;
    free(c->server);
    free(c->package);
    free(c->file);
    free(c->target);
    pthread_mutex_lock(&lock);
    c->used = 0;
    pthread_mutex_unlock(&lock);
    return E_OK;
}

static int set_info(int id, int upload, const char16_t *server, int port, const char16_t *packageID, const char16_t *file,
                    int encrypted, const char16_t *targetDir, callback_t callback, notify_t notify, crypt_t decrypt)
{
    struct client *c = get(id);
    if (!c)
        return E_GENERIC;
    c->upload = upload;
    c->server = to_utf8(server);
    c->port = port;
    c->package = to_utf8(packageID);
    c->file = to_utf8(file);
    c->target = to_utf8(targetDir);
    c->encrypted = encrypted;
    c->callback = callback;
    c->notify = notify;
    c->decrypt = decrypt;
    return E_OK;
}

EXPORT int SetUploadInfo(int id, const char16_t *server, int port, const char16_t *token, const char16_t *packageID, const char16_t *file,
                         int encryptFileName, callback_t callback, notify_t notify, crypt_t encrypt, crypt_t decrypt)
{
    return set_info(id, 1, server, port, packageID, file, encryptFileName, NULL, callback, notify, decrypt);
}

EXPORT int SetDownloadInfo(int id, const char16_t *server, int port, const char16_t *token, const char16_t *packageID, const char16_t *file,
                           int encryptFileName, const char16_t *targetDir, callback_t callback, notify_t notify, crypt_t encrypt, crypt_t decrypt)
{
    return set_info(id, 0, server, port, packageID, file, encryptFileName, targetDir, callback, notify, decrypt);
}

EXPORT int CancelTransfer(int id)
{
    struct client *c = get(id);
    if (c)
        c->cancelled = 1;
    return E_OK;
}

static int copy(struct client *c, const char *from, const char *to, const char *package, const char *name)
{
    int in = open(from, O_RDONLY);
    if (in < 0)
        return E_FILE_NOT_EXIST;
    struct stat st;
    fstat(in, &st);
    int out = open(to, O_WRONLY | O_CREAT | O_TRUNC, 0644);
    if (out < 0) {
        close(in);
        return E_GENERIC;
    }
    char16_t *package16 = to_utf16(package), *name16 = to_utf16(name);
    char *buffer = malloc(1 << 16);
    int64_t done = 0;
    int result = E_OK;
    ssize_t n;
    while ((n = read(in, buffer, 1 << 16)) > 0) {
        if (c->cancelled) {
            result = E_CANCEL;
            break;
        }
        if (write(out, buffer, (size_t)n) != n) {
            result = E_GENERIC;
            break;
        }
        done += n;
        if (c->callback)
            c->callback(st.st_size, done, package16, name16);
    }
    if (n < 0)
        result = E_GENERIC;
    free(buffer);
    close(in);
    close(out);
    free(package16);
    free(name16);
    if (result != E_OK)
        unlink(to);
    return result;
}

EXPORT int DoTransfer(int id)
{
    struct client *c = get(id);
    if (!c || !c->package || !c->file)
        return E_GENERIC;
    char *package;
    if (c->encrypted) {
        char16_t *encrypted = to_utf16(c->package), *plain = c->decrypt(encrypted);
        free(encrypted);
        if (!plain)
            return E_UNAUTHORIZE;
        package = to_utf8(plain);
        free(plain);
    } else
        package = strdup(c->package);

    char *guid = strchr(package, ':');
    if (guid)
        *guid++ = 0;
    const char *name = base_name(c->file);
    int result;
    if (!*package || strchr(package, '/') || strchr(package, '.') || !*name) {
        result = E_MS_INVALID_SUB;
    } else {
        char folder[4096], stored[8192], local[8192];
        snprintf(folder, sizeof folder, "%s/%s", storage(), package);
        snprintf(stored, sizeof stored, "%s/%s", folder, guid && *guid ? guid : name);
        char line[16384];
        snprintf(line, sizeof line, "%s %s of %s", c->upload ? "upload" : "download", name, package);
        log_line(LOG_INFO, line);
        if (c->upload) {
            mkdir(storage(), 0755);
            mkdir(folder, 0755);
            result = copy(c, c->file, stored, package, name);
        } else {
            snprintf(local, sizeof local, "%s/%s", c->target, name);
            result = copy(c, stored, local, package, name);
        }
    }
    if (result != E_OK && result != E_CANCEL && c->notify) {
        char16_t *what = to_utf16(result == E_FILE_NOT_EXIST ? "file not found" : "transfer failed"), *package16 = to_utf16(package),
                 *name16 = to_utf16(name);
        c->notify(result, what, package16, name16);
        free(what);
        free(package16);
        free(name16);
    }
    free(package);
    return result;
}

static int ping(const char16_t *server16, int port)
{
    char *server = to_utf8(server16), service[16];
    snprintf(service, sizeof service, "%d", port);
    struct addrinfo hints = {0}, *addresses = NULL;
    hints.ai_socktype = SOCK_STREAM;
    int result = E_MS_PING;
    if (server && getaddrinfo(server, service, &hints, &addresses) == 0) {
        for (struct addrinfo *a = addresses; a && result != E_OK; a = a->ai_next) {
            int s = socket(a->ai_family, a->ai_socktype | SOCK_NONBLOCK, a->ai_protocol);
            if (s < 0)
                continue;
            if (connect(s, a->ai_addr, a->ai_addrlen) == 0)
                result = E_OK;
            else if (errno == EINPROGRESS) {
                struct pollfd p = {s, POLLOUT, 0};
                int error = 0;
                socklen_t length = sizeof error;
                if (poll(&p, 1, 2000) == 1 && getsockopt(s, SOL_SOCKET, SO_ERROR, &error, &length) == 0 && error == 0)
                    result = E_OK;
            }
            close(s);
        }
        freeaddrinfo(addresses);
    }
    free(server);
    return result;
}

#ifdef MSTCP
EXPORT int Ping(const char16_t *server, int port, const char16_t *proxyServer, const char16_t *proxyPort,
                const char16_t *username, const char16_t *password, int type)
{
    return ping(server, port);
}

EXPORT int SetProxy(int id, const char16_t *server, const char16_t *port, const char16_t *username, const char16_t *password, int type)
{
    return get(id) ? E_OK : E_GENERIC;
}
#else
EXPORT int Ping(const char16_t *server, int port)
{
    return ping(server, port);
}
#endif

/*
 * Stand-in for the native JobProcessor library (JobProcessor.dll / libJobProcessor.so) that
 * DesktopClient.Service.JobProcessor binds through JobProcessorCaller. Exports ParseJob, SendJob,
 * ReleaseJob, Configure, Start, Stop and FreeNativeString; JSON in, {"result":n,"data":{...}} out.
 * Start runs a small IPP server on 127.0.0.1 that hands each Print-Job for a configured queue to
 * the CreateJob callback; SendJob/ReleaseJob deliver a file by RAW, LPR or IPP(S); ParseJob counts
 * pages and copies of PostScript and PDF files.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <netinet/in.h>
#include <openssl/ssl.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum { RES_OK = 0, RES_ERROR = 1, RES_INVALID_ARGUMENT = 101, RES_INVALID_JOB = 102, RES_SENDING_FAILED = 103 };
enum { P_RAW = 1, P_IPP, P_IPPS, P_UNKNOWN, P_LPR };

typedef char *(*CreateJobCallback)(const char *createJobJson);

/* ---------- string builder ---------- */

typedef struct { char *s; size_t len, cap; } sb;

static void sb_add(sb *b, const void *p, size_t n)
{
    if (b->len + n + 1 > b->cap) {
        b->cap = (b->len + n + 1) * 2;
        b->s = realloc(b->s, b->cap);
    }
    memcpy(b->s + b->len, p, n);
    b->len += n;
    b->s[b->len] = 0;
}

#define sb_lit(b, s) sb_add(b, s, sizeof(s) - 1)

static void sb_printf(sb *b, const char *fmt, ...)
{
    char tmp[1024];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    sb_add(b, tmp, n < (int)sizeof tmp ? (size_t)n : sizeof tmp - 1);
}

static void sb_json_str(sb *b, const char *s)
{
    if (!s) { sb_lit(b, "null"); return; }
    sb_lit(b, "\"");
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') { sb_lit(b, "\\"); sb_add(b, s, 1); }
        else if (c < 0x20) sb_printf(b, "\\u%04x", c);
        else sb_add(b, s, 1);
    }
    sb_lit(b, "\"");
}

static char *reply(int result, const char *message)
{
    sb b = {0};
    sb_printf(&b, "{\"result\":%d,\"data\":{", result);
    if (message) { sb_lit(&b, "\"message\":"); sb_json_str(&b, message); }
    sb_lit(&b, "}}");
    return b.s;
}

/* ---------- JSON reader ---------- */

enum { J_NULL, J_BOOL, J_NUM, J_STR, J_ARR, J_OBJ };
typedef struct json { int type; char *key; char *str; double num; struct json *child, *next; } json;

static void json_free(json *j)
{
    while (j) {
        json *n = j->next;
        json_free(j->child);
        free(j->key);
        free(j->str);
        free(j);
        j = n;
    }
}

static const char *ws(const char *p) { while (*p && isspace((unsigned char)*p)) p++; return p; }

static void put_utf8(sb *b, unsigned cp)
{
    char o[4];
    if (cp < 0x80) { o[0] = cp; sb_add(b, o, 1); }
    else if (cp < 0x800) { o[0] = 0xC0 | cp >> 6; o[1] = 0x80 | (cp & 0x3F); sb_add(b, o, 2); }
    else if (cp < 0x10000) { o[0] = 0xE0 | cp >> 12; o[1] = 0x80 | (cp >> 6 & 0x3F); o[2] = 0x80 | (cp & 0x3F); sb_add(b, o, 3); }
    else { o[0] = 0xF0 | cp >> 18; o[1] = 0x80 | (cp >> 12 & 0x3F); o[2] = 0x80 | (cp >> 6 & 0x3F); o[3] = 0x80 | (cp & 0x3F); sb_add(b, o, 4); }
}

static char *json_string(const char **pp)
{
    const char *p = *pp + 1;
    sb b = {0};
    sb_lit(&b, "");
    while (*p && *p != '"') {
        if (*p != '\\') { sb_add(&b, p++, 1); continue; }
        p++;
        switch (*p) {
        case 'b': sb_lit(&b, "\b"); break;
        case 'f': sb_lit(&b, "\f"); break;
        case 'n': sb_lit(&b, "\n"); break;
        case 'r': sb_lit(&b, "\r"); break;
        case 't': sb_lit(&b, "\t"); break;
        case 'u': {
            unsigned cp = (unsigned)strtoul((char[5]){p[1], p[2], p[3], p[4], 0}, NULL, 16);
            p += 4;
            if (cp >= 0xD800 && cp < 0xDC00 && p[1] == '\\' && p[2] == 'u') {
                unsigned lo = (unsigned)strtoul((char[5]){p[3], p[4], p[5], p[6], 0}, NULL, 16);
                cp = 0x10000 + ((cp - 0xD800) << 10) + (lo - 0xDC00);
                p += 6;
            }
            put_utf8(&b, cp);
            break;
        }
        default: if (*p) sb_add(&b, p, 1);
        }
        if (*p) p++;
    }
    *pp = *p ? p + 1 : p;
    return b.s;
}

static json *json_value(const char **pp)
{
    const char *p = ws(*pp);
    json *j = calloc(1, sizeof *j);
    if (*p == '{' || *p == '[') {
        char close = *p == '{' ? '}' : ']';
        json **tail = &j->child;
        j->type = *p == '{' ? J_OBJ : J_ARR;
        p = ws(p + 1);
        while (*p && *p != close) {
            char *key = NULL;
            if (j->type == J_OBJ) {
                if (*p != '"') break;
                key = json_string(&p);
                p = ws(p);
                if (*p == ':') p++;
            }
            json *c = json_value(&p);
            c->key = key;
            *tail = c;
            tail = &c->next;
            p = ws(p);
            if (*p == ',') p = ws(p + 1);
        }
        if (*p) p++;
    } else if (*p == '"') {
        j->type = J_STR;
        j->str = json_string(&p);
    } else if (!strncmp(p, "true", 4)) { j->type = J_BOOL; j->num = 1; p += 4; }
    else if (!strncmp(p, "false", 5)) { j->type = J_BOOL; p += 5; }
    else if (!strncmp(p, "null", 4)) { p += 4; }
    else {
        char *end;
        j->type = J_NUM;
        j->num = strtod(p, &end);
        p = end == p ? p + (*p != 0) : end;
    }
    *pp = p;
    return j;
}

static json *json_parse(const char *text) { return text ? json_value(&text) : NULL; }

/* Looks up a dotted path of object keys (case-insensitive, like the managed reader). */
static json *jget(json *j, const char *path)
{
    char key[64];
    while (j && *path) {
        size_t n = strcspn(path, ".");
        snprintf(key, sizeof key, "%.*s", (int)n, path);
        path += n + (path[n] == '.');
        json *c = j->type == J_OBJ ? j->child : NULL;
        while (c && strcasecmp(c->key, key)) c = c->next;
        j = c;
    }
    return j;
}

static const char *jstr(json *j, const char *path)
{
    json *v = jget(j, path);
    return v && v->type == J_STR ? v->str : NULL;
}

static long jnum(json *j, const char *path, long def)
{
    json *v = jget(j, path);
    return v && (v->type == J_NUM || v->type == J_BOOL) ? (long)v->num : def;
}

/* ---------- state and log ---------- */

typedef struct { int id; char *name; } printer;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static printer *g_printers;
static int g_printer_count;
static CreateJobCallback g_callback;
static char *g_log_path;
static char *g_base_path;
static int g_listen = -1;
static volatile int g_running;
static pthread_t g_thread;
static long g_job_counter;

static void log_line(const char *fmt, ...)
{
    pthread_mutex_lock(&g_lock);
    FILE *f = g_log_path ? fopen(g_log_path, "a") : NULL;
    if (f) {
        time_t t = time(NULL);
        char ts[32];
        strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&t));
        fprintf(f, "%s ", ts);
        va_list ap;
        va_start(ap, fmt);
        vfprintf(f, fmt, ap);
        va_end(ap);
        fputc('\n', f);
        fclose(f);
    }
    pthread_mutex_unlock(&g_lock);
}

static const char *temp_dir(void)
{
    const char *d = getenv("TMPDIR");
    return d && *d ? d : "/tmp";
}

static char *read_file(const char *path, size_t *len)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    sb b = {0};
    char buf[65536];
    size_t n;
    sb_lit(&b, "");
    while ((n = fread(buf, 1, sizeof buf, f)) > 0) sb_add(&b, buf, n);
    int bad = ferror(f);
    fclose(f);
    if (bad) { free(b.s); return NULL; }
    *len = b.len;
    return b.s;
}

/* ---------- connections (plain or TLS) ---------- */

typedef struct { int fd; SSL_CTX *ctx; SSL *ssl; } conn;

static void conn_close(conn *c)
{
    if (c->ssl) { SSL_shutdown(c->ssl); SSL_free(c->ssl); }
    if (c->ctx) SSL_CTX_free(c->ctx);
    if (c->fd >= 0) close(c->fd);
    c->fd = -1; c->ssl = NULL; c->ctx = NULL;
}

static int conn_write(conn *c, const void *p, size_t n)
{
    const char *s = p;
    while (n > 0) {
        long w = c->ssl ? SSL_write(c->ssl, s, n > 1 << 30 ? 1 << 30 : (int)n) : send(c->fd, s, n, MSG_NOSIGNAL);
        if (w <= 0) { if (!c->ssl && errno == EINTR) continue; return -1; }
        s += w; n -= (size_t)w;
    }
    return 0;
}

static long conn_read(conn *c, void *p, size_t n)
{
    return c->ssl ? SSL_read(c->ssl, p, (int)n) : recv(c->fd, p, n, 0);
}

/* Connects to host:port within the timeouts; returns -1 with err filled when it can't. */
static int conn_open(conn *c, const char *host, int port, long connect_ms, long socket_ms, char *err, size_t errlen)
{
    struct addrinfo hints = {0}, *res, *ai;
    char ports[16];
    c->fd = -1; c->ssl = NULL; c->ctx = NULL;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(ports, sizeof ports, "%d", port);
    int rc = getaddrinfo(host, ports, &hints, &res);
    if (rc) { snprintf(err, errlen, "Cannot resolve %s: %s", host, gai_strerror(rc)); return -1; }
    snprintf(err, errlen, "Cannot connect to %s:%d", host, port);
    for (ai = res; ai && c->fd < 0; ai = ai->ai_next) {
        int fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (fd < 0) continue;
        fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) | O_NONBLOCK);
        int ok = connect(fd, ai->ai_addr, ai->ai_addrlen) == 0;
        if (!ok && errno == EINPROGRESS) {
            struct pollfd pfd = { fd, POLLOUT, 0 };
            int soerr = 0;
            socklen_t sl = sizeof soerr;
            ok = poll(&pfd, 1, connect_ms > 0 ? (int)connect_ms : -1) == 1
                && getsockopt(fd, SOL_SOCKET, SO_ERROR, &soerr, &sl) == 0 && soerr == 0;
            if (!ok) errno = soerr ? soerr : ETIMEDOUT;
        }
        if (!ok) { snprintf(err, errlen, "Cannot connect to %s:%d: %s", host, port, strerror(errno)); close(fd); continue; }
        fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) & ~O_NONBLOCK);
        if (socket_ms > 0) {
            struct timeval tv = { socket_ms / 1000, (socket_ms % 1000) * 1000 };
            setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
            setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
        }
        c->fd = fd;
    }
    freeaddrinfo(res);
    return c->fd < 0 ? -1 : 0;
}

/* Starts TLS on an open connection with the tlsOptions of connectionConfig. */
static int conn_tls(conn *c, const char *host, json *tls, char *err, size_t errlen)
{
    static const int versions[] = { SSL3_VERSION, SSL3_VERSION, TLS1_VERSION, TLS1_1_VERSION, TLS1_2_VERSION, TLS1_3_VERSION };
    long min = jnum(tls, "minProtocol", 2);
    const char *excluded = jstr(tls, "excludedSslCiphers");
    unsigned char addr[16];

    c->ctx = SSL_CTX_new(TLS_client_method());
    SSL_CTX_set_min_proto_version(c->ctx, versions[min >= 0 && min <= 5 ? min : 2]);
    if (excluded && *excluded) {
        sb list = {0};
        sb_lit(&list, "DEFAULT");
        for (const char *p = excluded; *p;) {
            size_t n = strcspn(p, ":, ");
            if (n) { sb_lit(&list, ":!"); sb_add(&list, p, n); }
            p += n + (p[n] != 0);
        }
        SSL_CTX_set_cipher_list(c->ctx, list.s);
        free(list.s);
    }
    int verify = jnum(tls, "verifyPeerCertificate", 0) != 0;
    SSL_CTX_set_verify(c->ctx, verify ? SSL_VERIFY_PEER : SSL_VERIFY_NONE, NULL);
    if (verify) SSL_CTX_set_default_verify_paths(c->ctx);
    c->ssl = SSL_new(c->ctx);
    SSL_set_fd(c->ssl, c->fd);
    if (inet_pton(AF_INET, host, addr) != 1 && inet_pton(AF_INET6, host, addr) != 1) SSL_set_tlsext_host_name(c->ssl, (char *)host);
    if (verify) SSL_set1_host(c->ssl, host);
    if (SSL_connect(c->ssl) != 1) {
        snprintf(err, errlen, "TLS handshake with %s failed", host);
        SSL_free(c->ssl);
        c->ssl = NULL;
        return -1;
    }
    return 0;
}

/* ---------- IPP encoding ---------- */

static void ipp_attr(sb *b, unsigned char tag, const char *name, const void *value, size_t len)
{
    unsigned char h[3] = { tag, (unsigned char)(strlen(name) >> 8), (unsigned char)strlen(name) };
    unsigned char l[2] = { (unsigned char)(len >> 8), (unsigned char)len };
    sb_add(b, h, 3);
    sb_add(b, name, strlen(name));
    sb_add(b, l, 2);
    sb_add(b, value, len);
}

static void ipp_str(sb *b, unsigned char tag, const char *name, const char *value)
{
    ipp_attr(b, tag, name, value, strlen(value));
}

static void ipp_int(sb *b, unsigned char tag, const char *name, int v)
{
    unsigned char be[4] = { (unsigned char)(v >> 24), (unsigned char)(v >> 16), (unsigned char)(v >> 8), (unsigned char)v };
    ipp_attr(b, tag, name, be, 4);
}

static void ipp_header(sb *b, int major, int minor, int code, uint32_t request_id)
{
    unsigned char h[8] = { (unsigned char)major, (unsigned char)minor, (unsigned char)(code >> 8), (unsigned char)code,
        (unsigned char)(request_id >> 24), (unsigned char)(request_id >> 16), (unsigned char)(request_id >> 8), (unsigned char)request_id };
    sb_add(b, h, 8);
    sb_lit(b, "\x01");
    ipp_str(b, 0x47, "attributes-charset", "utf-8");
    ipp_str(b, 0x48, "attributes-natural-language", "en");
}

/* ---------- sending ---------- */

static char *send_raw(conn *c, const char *data, size_t len)
{
    if (conn_write(c, data, len)) return reply(RES_SENDING_FAILED, "Sending the job data failed");
    shutdown(c->fd, SHUT_WR);
    return reply(RES_OK, NULL);
}

static int lpr_ack(conn *c)
{
    char a = 1;
    return conn_read(c, &a, 1) == 1 && a == 0 ? 0 : -1;
}

/* RFC 1179: receive job, control file, data file. */
static char *send_lpr(conn *c, json *extra, const char *data, size_t len)
{
    const char *queue = jstr(extra, "queue"), *user = jstr(extra, "userName");
    const char *host = jstr(extra, "senderHostName"), *name = jstr(extra, "jobName");
    char shorthost[32], dfname[64], cmd[256];
    sb ctl = {0};
    int number = (int)(__atomic_add_fetch(&g_job_counter, 1, __ATOMIC_SEQ_CST) % 1000);

    snprintf(shorthost, sizeof shorthost, "%s", host && *host ? host : "localhost");
    snprintf(dfname, sizeof dfname, "dfA%03d%s", number, shorthost);
    sb_printf(&ctl, "H%s\nP%s\n", shorthost, user && *user ? user : "unknown");
    if (name && *name) sb_printf(&ctl, "J%s\nN%s\n", name, name);
    sb_printf(&ctl, "l%s\nU%s\n", dfname, dfname);

    int n = snprintf(cmd, sizeof cmd, "\x02%s\n", queue && *queue ? queue : "lp");
    if (conn_write(c, cmd, n) || lpr_ack(c)) { free(ctl.s); return reply(RES_ERROR, "LPR server refused the queue"); }
    n = snprintf(cmd, sizeof cmd, "\x02%zu cfA%03d%s\n", ctl.len, number, shorthost);
    int bad = conn_write(c, cmd, n) || lpr_ack(c) || conn_write(c, ctl.s, ctl.len + 1) || lpr_ack(c);
    free(ctl.s);
    if (bad) return reply(RES_SENDING_FAILED, "Sending the LPR control file failed");
    n = snprintf(cmd, sizeof cmd, "\x03%zu %s\n", len, dfname);
    if (conn_write(c, cmd, n) || lpr_ack(c) || conn_write(c, data, len) || conn_write(c, "", 1) || lpr_ack(c))
        return reply(RES_SENDING_FAILED, "Sending the LPR data file failed");
    return reply(RES_OK, NULL);
}

static char *send_ipp(conn *c, const char *host, int port, const char *url, const char *path, json *extra, json *options,
                      const char *data, size_t len)
{
    const char *user = jstr(extra, "userName"), *name = jstr(extra, "jobName"), *token = jstr(extra, "userAccessToken");
    sb ipp = {0}, req = {0}, resp = {0};
    char buf[8192], msg[128];
    long n;

    ipp_header(&ipp, 1, 1, 0x0002, 1);
    ipp_str(&ipp, 0x45, "printer-uri", url);
    if (user && *user) ipp_str(&ipp, 0x42, "requesting-user-name", user);
    if (name && *name) ipp_str(&ipp, 0x42, "job-name", name);
    ipp_str(&ipp, 0x49, "document-format", "application/octet-stream");
    sb_lit(&ipp, "\x02");
    if (jnum(options, "copies", 0) > 0) ipp_int(&ipp, 0x21, "copies", (int)jnum(options, "copies", 1));
    long duplex = jnum(options, "duplex", -1), color = jnum(options, "color", -1);
    if (duplex >= 0) ipp_str(&ipp, 0x44, "sides", duplex == 1 ? "two-sided-long-edge" : duplex == 2 ? "two-sided-short-edge" : "one-sided");
    if (color >= 0) ipp_str(&ipp, 0x44, "print-color-mode", color == 1 ? "monochrome" : "color");
    sb_lit(&ipp, "\x03");

    sb_printf(&req, "POST %s HTTP/1.1\r\nHost: %s:%d\r\nContent-Type: application/ipp\r\nContent-Length: %zu\r\nConnection: close\r\n",
              path, host, port, ipp.len + len);
    if (token && *token) { sb_lit(&req, "Authorization: Bearer "); sb_add(&req, token, strlen(token)); sb_lit(&req, "\r\n"); }
    sb_lit(&req, "\r\n");
    int bad = conn_write(c, req.s, req.len) || conn_write(c, ipp.s, ipp.len) || conn_write(c, data, len);
    free(req.s);
    free(ipp.s);
    if (bad) return reply(RES_SENDING_FAILED, "Sending the IPP request failed");
    while ((n = conn_read(c, buf, sizeof buf)) > 0) sb_add(&resp, buf, (size_t)n);

    int http = 0;
    char *body = resp.s ? strstr(resp.s, "\r\n\r\n") : NULL;
    if (!body || sscanf(resp.s, "HTTP/%*s %d", &http) != 1) { free(resp.s); return reply(RES_SENDING_FAILED, "No IPP response"); }
    body += 4;
    if (strcasestr(resp.s, "transfer-encoding: chunked") && strstr(body, "\r\n")) body = strstr(body, "\r\n") + 2;
    int status = body + 4 <= resp.s + resp.len ? ((unsigned char)body[2] << 8 | (unsigned char)body[3]) : -1;
    free(resp.s);
    if (http != 200) {
        snprintf(msg, sizeof msg, "IPP server answered HTTP %d", http);
        return reply(http >= 500 ? RES_SENDING_FAILED : RES_ERROR, msg);
    }
    if (status >= 0 && status < 0x0100) return reply(RES_OK, NULL);
    snprintf(msg, sizeof msg, "IPP server answered status 0x%04x", status);
    return reply(status >= 0x0500 || status < 0 ? RES_SENDING_FAILED : RES_ERROR, msg);
}

/* Splits scheme://host[:port]/path; returns the port or the given default. */
static int split_url(const char *url, char *scheme, size_t sl, char *host, size_t hl, const char **path, int def)
{
    const char *p = strstr(url, "://");
    int port = def;
    if (!p) return -1;
    snprintf(scheme, sl, "%.*s", (int)(p - url), url);
    p += 3;
    const char *end = p + strcspn(p, "/?");
    const char *colon = *p == '[' ? strchr(p, ']') : p;
    colon = colon ? memchr(colon, ':', (size_t)(end - colon)) : NULL;
    snprintf(host, hl, "%.*s", (int)((colon ? colon : end) - p), p);
    if (colon) port = atoi(colon + 1);
    *path = *end ? end : "/";
    return port;
}

static char *deliver(json *sender, const char *file, json *options)
{
    json *cc = jget(sender, "config.connectionConfig");
    json *extra = jget(sender, "additionalParams");
    json *tls = jget(cc, "tlsOptions");
    long protocol = jnum(sender, "config.protocol", 0);
    const char *ip = jstr(cc, "printerInfo.ip"), *url = jstr(cc, "printerInfo.ippUrl");
    int port = (int)jnum(cc, "printerInfo.port", 0);
    char err[256], scheme[16] = "", urlhost[256] = "";
    const char *path = "/";
    size_t len;
    conn c;

    if (!sender || !file) return reply(RES_INVALID_ARGUMENT, "jobFilePath and config are required");
    if (protocol != P_RAW && protocol != P_LPR && protocol != P_IPP && protocol != P_IPPS)
        return reply(RES_INVALID_ARGUMENT, "Printing protocol not supported");
    int ipp = protocol == P_IPP || protocol == P_IPPS;
    if (ipp) {
        int urlport = url ? split_url(url, scheme, sizeof scheme, urlhost, sizeof urlhost, &path,
                                      strncasecmp(url, "https", 5) ? 631 : 443) : -1;
        if (urlport < 0) return reply(RES_INVALID_ARGUMENT, "ippUrl is missing or invalid");
        if (!ip || !*ip) ip = urlhost;
        if (port <= 0) port = urlport;
    }
    if (!ip || !*ip) return reply(RES_INVALID_ARGUMENT, "Printer address is missing");
    if (port <= 0) port = protocol == P_RAW ? 9100 : ipp ? 631 : 515;

    char *data = read_file(file, &len);
    if (!data) return reply(RES_INVALID_JOB, "Cannot read the job file");
    if (conn_open(&c, ip, port, jnum(cc, "connectTimeout", 10000), jnum(cc, "socketTimeout", 30000), err, sizeof err)) {
        free(data);
        log_line("Sending %s to %s:%d failed: %s", file, ip, port, err);
        return reply(RES_SENDING_FAILED, err);
    }
    int secure = protocol == P_IPPS || !strcasecmp(scheme, "ipps") || !strcasecmp(scheme, "https") || (!ipp && tls);
    char *result;
    if (secure && conn_tls(&c, ip, tls, err, sizeof err)) result = reply(RES_SENDING_FAILED, err);
    else if (protocol == P_RAW) result = send_raw(&c, data, len);
    else if (!ipp) result = send_lpr(&c, extra, data, len);
    else result = send_ipp(&c, ip, port, url, path, extra, options, data, len);
    conn_close(&c);
    free(data);
    log_line("Sent %s to %s:%d (protocol %ld): %s", file, ip, port, protocol, result);
    return result;
}

EXPORT char *SendJob(const char *jobSenderParamsJson)
{
    json *j = json_parse(jobSenderParamsJson);
    char *r = deliver(j, jstr(j, "jobFilePath"), jget(j, "additionalParams.releaseOptions"));
    json_free(j);
    return r;
}

EXPORT char *ReleaseJob(const char *jobReleaserParamsJson)
{
    json *j = json_parse(jobReleaserParamsJson);
    json *sender = jget(j, "jobSender");
    const char *file = jstr(j, "jobFilePath");
    json *options = jget(j, "jobModifier.releaseOptions");
    char *r = deliver(sender, file ? file : jstr(sender, "jobFilePath"), options ? options : jget(sender, "additionalParams.releaseOptions"));
    json_free(j);
    return r;
}

/* ---------- parsing ---------- */

static const char *find(const char *buf, size_t len, const char *from, const char *needle)
{
    return memmem(from, len - (size_t)(from - buf), needle, strlen(needle));
}

static int count(const char *buf, size_t len, const char *needle)
{
    int n = 0;
    for (const char *p = buf; (p = find(buf, len, p, needle)); p++) n++;
    return n;
}

/* Reads the number after needle (skipping spaces, '[' and ':'); def when absent. */
static double number_after(const char *buf, size_t len, const char *needle, double def)
{
    const char *p = find(buf, len, buf, needle);
    if (!p) return def;
    p += strlen(needle);
    while (p < buf + len && (*p == ' ' || *p == '[' || *p == ':' || *p == '=' || *p == '\t')) p++;
    return p < buf + len && (isdigit((unsigned char)*p) || *p == '.') ? strtod(p, NULL) : def;
}

static int paper_code(double w, double h)
{
    static const struct { double w, h; int code; } sizes[] = {
        {595, 842, 5}, {842, 1191, 6}, {420, 595, 14}, {729, 1032, 15}, {709, 1001, 15}, {516, 729, 16}, {499, 709, 16},
        {612, 936, 17}, {792, 1224, 18}, {612, 1008, 19}, {612, 792, 20}, {396, 612, 21} };
    if (w > h) { double t = w; w = h; h = t; }
    for (size_t i = 0; i < sizeof sizes / sizeof *sizes; i++)
        if (abs((int)(w - sizes[i].w)) <= 2 && abs((int)(h - sizes[i].h)) <= 2) return sizes[i].code;
    return 7;
}

static int pjl_paper(const char *name)
{
    static const struct { const char *name; int code; } names[] = {
        {"A4", 5}, {"A3", 6}, {"A5", 14}, {"B4", 15}, {"B5", 16}, {"FOLIO", 17}, {"LEDGER", 18}, {"LEGAL", 19},
        {"LETTER", 20}, {"STATEMENT", 21} };
    for (size_t i = 0; i < sizeof names / sizeof *names; i++)
        if (!strncasecmp(name, names[i].name, strlen(names[i].name)) && !isalnum((unsigned char)name[strlen(names[i].name)]))
            return names[i].code;
    return 7;
}

/* Reads a PJL header value "@PJL SET KEY=value" into out; returns 1 when present. */
static int pjl_value(const char *buf, size_t len, const char *key, char *out, size_t outlen)
{
    char needle[64];
    snprintf(needle, sizeof needle, "@PJL SET %s", key);
    for (const char *p = buf; p < buf + len; p++) {
        if (*p != '@' || (size_t)(buf + len - p) < strlen(needle) || strncasecmp(p, needle, strlen(needle))) continue;
        p += strlen(needle);
        while (p < buf + len && (*p == ' ' || *p == '=')) p++;
        size_t n = 0;
        while (p + n < buf + len && n + 1 < outlen && p[n] != '\r' && p[n] != '\n' && p[n] != ' ') n++;
        snprintf(out, outlen, "%.*s", (int)n, p);
        return 1;
    }
    return 0;
}

EXPORT char *ParseJob(const char *jobPath)
{
    size_t len;
    char *buf = read_file(jobPath, &len);
    if (!buf || len == 0) { free(buf); return reply(RES_INVALID_JOB, "The job file cannot be read"); }

    size_t head = len < 65536 ? len : 65536;
    int pjl = len >= 9 && !memcmp(buf, "\x1B%-12345X", 9);
    const char *pdf = memmem(buf, head, "%PDF-", 5), *ps = memmem(buf, head, "%!PS", 4);
    int pages = -1, copies = 1, duplex = -1, paper = -1, color = 0;
    char v[64];

    if (pdf) {
        for (const char *p = buf; (p = find(buf, len, p, "/Type")); p++) {
            const char *q = p + 5;
            while (q < buf + len && isspace((unsigned char)*q)) q++;
            if (buf + len - q >= 6 && !memcmp(q, "/Page", 5) && !isalpha((unsigned char)q[5])) pages = pages < 0 ? 1 : pages + 1;
        }
        if (pages < 0) {
            for (const char *p = buf; (p = find(buf, len, p, "/Count")); p++) {
                int n = (int)number_after(p, (size_t)(buf + len - p), "/Count", -1);
                if (n > pages) pages = n;
            }
        }
        copies = (int)number_after(buf, len, "/NumCopies", 1);
        duplex = find(buf, len, buf, "/DuplexFlipShortEdge") ? 2 : find(buf, len, buf, "/DuplexFlipLongEdge") ? 1 : -1;
        const char *mb = find(buf, len, buf, "/MediaBox");
        if (mb) {
            double x0, y0, x1, y1;
            const char *p = mb + 9;
            while (p < buf + len && (*p == ' ' || *p == '[')) p++;
            if (sscanf(p, "%lf %lf %lf %lf", &x0, &y0, &x1, &y1) == 4) paper = paper_code(x1 - x0, y1 - y0);
        }
        color = find(buf, len, buf, "/DeviceRGB") || find(buf, len, buf, "/DeviceCMYK") || find(buf, len, buf, "/ICCBased");
    } else if (ps) {
        pages = count(buf, len, "\n%%Page:");
        if (pages == 0) pages = (int)number_after(buf, len, "%%Pages:", -1);
        if (pages < 0) pages = count(buf, len, "showpage");
        copies = (int)number_after(buf, len, "/#copies", number_after(buf, len, "/NumCopies", 1));
        if (find(buf, len, buf, "/Duplex true")) duplex = find(buf, len, buf, "/Tumble true") ? 2 : 1;
        else if (find(buf, len, buf, "/Duplex false")) duplex = 0;
        const char *size = find(buf, len, buf, "/PageSize");
        if (size) {
            double w, h;
            const char *p = size + 9;
            while (p < buf + len && (*p == ' ' || *p == '[')) p++;
            if (sscanf(p, "%lf %lf", &w, &h) == 2) paper = paper_code(w, h);
        }
        color = find(buf, len, buf, "setrgbcolor") || find(buf, len, buf, "setcmykcolor") || find(buf, len, buf, "sethsbcolor");
    }
    if (pjl) {
        if (pjl_value(buf, head, "COPIES", v, sizeof v) || pjl_value(buf, head, "QTY", v, sizeof v)) copies = atoi(v);
        if (pjl_value(buf, head, "DUPLEX", v, sizeof v))
            duplex = strcasecmp(v, "ON") ? 0 : pjl_value(buf, head, "BINDING", v, sizeof v) && !strcasecmp(v, "SHORTEDGE") ? 2 : 1;
        if (pjl_value(buf, head, "PAPER", v, sizeof v)) paper = pjl_paper(v);
    }
    free(buf);

    char path[4096];
    snprintf(path, sizeof path, "%s/jobprocessor-XXXXXX.json", temp_dir());
    int fd = mkstemps(path, 5);
    if (fd < 0) return reply(RES_ERROR, "Cannot create the metadata file");
    sb m = {0};
    sb_printf(&m, "{\"jobInfo\":{\"version\":1,\"pjl\":%s,\"copies\":%d", pjl ? "true" : "false", copies > 0 ? copies : 1);
    if (pages >= 0) sb_printf(&m, ",\"monoCount\":%d,\"colorCount\":%d", color ? 0 : pages, color ? pages : 0);
    if (duplex >= 0) sb_printf(&m, ",\"duplex\":%d", duplex);
    if (paper >= 0) sb_printf(&m, ",\"paper\":%d", paper);
    sb_lit(&m, "}}");
    int bad = write(fd, m.s, m.len) != (ssize_t)m.len;
    close(fd);
    free(m.s);
    if (bad) { unlink(path); return reply(RES_ERROR, "Cannot write the metadata file"); }

    sb r = {0};
    sb_printf(&r, "{\"result\":%d,\"data\":{\"metadataFilePath\":", RES_OK);
    sb_json_str(&r, path);
    sb_lit(&r, "}}");
    return r.s;
}

/* ---------- IPP server ---------- */

typedef struct { char name[256], user[256], host[256], format[256], document[256]; int copies, duplex, color; } ipp_job;

/* Reads the operation and job attributes; returns the offset of the document data, -1 if malformed. */
static long ipp_read_attributes(const unsigned char *b, size_t len, ipp_job *job)
{
    size_t p = 8;
    while (p < len) {
        unsigned char tag = b[p++];
        if (tag == 0x03) return (long)p;
        if (tag < 0x10) continue;
        if (p + 2 > len) return -1;
        size_t nl = (size_t)(b[p] << 8 | b[p + 1]);
        if (p + 2 + nl + 2 > len) return -1;
        char name[128];
        snprintf(name, sizeof name, "%.*s", (int)nl, (const char *)b + p + 2);
        p += 2 + nl;
        size_t vl = (size_t)(b[p] << 8 | b[p + 1]);
        const unsigned char *v = b + p + 2;
        if (p + 2 + vl > len) return -1;
        p += 2 + vl;
        if (tag == 0x35 || tag == 0x36) {   /* text/name with language: skip the language */
            size_t ll = vl >= 2 ? (size_t)(v[0] << 8 | v[1]) : 0;
            if (2 + ll + 2 > vl) continue;
            v += 2 + ll;
            vl = (size_t)(v[0] << 8 | v[1]);
            v += 2;
        }
        char *dest = !strcmp(name, "job-name") ? job->name : !strcmp(name, "requesting-user-name") ? job->user
            : !strcmp(name, "job-originating-host-name") ? job->host : !strcmp(name, "document-format") ? job->format
            : !strcmp(name, "document-name") ? job->document : NULL;
        if (dest) snprintf(dest, 256 > vl ? vl + 1 : 256, "%.*s", (int)vl, (const char *)v);
        else if (!strcmp(name, "copies") && vl == 4) job->copies = v[0] << 24 | v[1] << 16 | v[2] << 8 | v[3];
        else if (!strcmp(name, "sides")) job->duplex = vl > 10 && !memcmp(v, "two-sided-", 10) ? (v[10] == 'l' ? 1 : 2) : 0;
        else if (!strcmp(name, "print-color-mode")) job->color = vl >= 4 && !memcmp(v, "mono", 4) ? 1 : 0;
    }
    return -1;
}

static void url_decode(char *s)
{
    char *o = s;
    for (; *s; s++, o++) {
        if (*s == '%' && isxdigit((unsigned char)s[1]) && isxdigit((unsigned char)s[2])) {
            *o = (char)strtol((char[3]){s[1], s[2], 0}, NULL, 16);
            s += 2;
        } else *o = *s;
    }
    *o = 0;
}

/* Saves the document, hands it to the callback and returns the IPP status. */
static int receive_job(const char *queue, const char *peer, ipp_job *job, const unsigned char *data, size_t len, int *job_id)
{
    int printer_id = -1;
    char name[256] = "";
    CreateJobCallback cb;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_printer_count; i++)
        if (!strcasecmp(g_printers[i].name, queue)) { printer_id = g_printers[i].id; snprintf(name, sizeof name, "%s", g_printers[i].name); }
    cb = g_callback;
    pthread_mutex_unlock(&g_lock);
    if (printer_id < 0 || !cb) return 0x0406;

    char path[4096];
    snprintf(path, sizeof path, "%s/jobprocessor-XXXXXX", temp_dir());
    int fd = mkstemp(path);
    if (fd < 0) return 0x0500;
    int bad = len && write(fd, data, len) != (ssize_t)len;
    close(fd);
    if (bad) { unlink(path); return 0x0500; }

    sb j = {0};
    sb_printf(&j, "{\"printerId\":%d,\"printerName\":", printer_id);
    sb_json_str(&j, name);
    sb_lit(&j, ",\"filePath\":"); sb_json_str(&j, path);
    sb_lit(&j, ",\"fileName\":"); sb_json_str(&j, *job->document ? job->document : strrchr(path, '/') + 1);
    sb_lit(&j, ",\"name\":"); sb_json_str(&j, *job->name ? job->name : job->document);
    sb_lit(&j, ",\"userName\":"); sb_json_str(&j, job->user);
    sb_lit(&j, ",\"hostname\":"); sb_json_str(&j, *job->host ? job->host : peer);
    sb_lit(&j, ",\"ipAddress\":"); sb_json_str(&j, peer);
    sb_lit(&j, ",\"documentFormat\":"); sb_json_str(&j, *job->format ? job->format : NULL);
    sb_printf(&j, ",\"size\":%zu,\"projectId\":null,\"releaseOptions\":", len);
    if (job->copies > 0 || job->duplex >= 0 || job->color >= 0) {
        sb_lit(&j, "{");
        if (job->copies > 0) sb_printf(&j, "\"copies\":%d,", job->copies);
        if (job->duplex >= 0) sb_printf(&j, "\"duplex\":%d,", job->duplex);
        if (job->color >= 0) sb_printf(&j, "\"color\":%d,", job->color);
        j.s[j.len - 1] = '}';
    } else sb_lit(&j, "null");
    sb_lit(&j, "}");

    *job_id = (int)__atomic_add_fetch(&g_job_counter, 1, __ATOMIC_SEQ_CST);
    log_line("Received job %d for queue %s: %s (%zu bytes)", *job_id, name, path, len);
    char *answer = cb(j.s);
    free(j.s);
    free(answer);
    return 0x0000;
}

static int read_exact(int fd, sb *b, size_t n)
{
    char buf[65536];
    while (n > 0) {
        long r = recv(fd, buf, n < sizeof buf ? n : sizeof buf, 0);
        if (r <= 0) return -1;
        sb_add(b, buf, (size_t)r);
        n -= (size_t)r;
    }
    return 0;
}

static void handle_client(int fd, const char *peer)
{
    sb in = {0}, body = {0}, out = {0};
    char buf[8192], method[16] = "", path[2048] = "";
    char *end = NULL;
    long n;
    struct timeval tv = { 30, 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);

    while (!(end = in.s ? strstr(in.s, "\r\n\r\n") : NULL) && in.len < 65536 && (n = recv(fd, buf, sizeof buf, 0)) > 0)
        sb_add(&in, buf, (size_t)n);
    if (!end || sscanf(in.s, "%15s %2047s", method, path) != 2) goto done;
    size_t header_len = (size_t)(end - in.s) + 4;
    *end = 0;
    if (strcasestr(in.s, "\r\nExpect: 100-continue")) send(fd, "HTTP/1.1 100 Continue\r\n\r\n", 25, MSG_NOSIGNAL);
    if (strcasecmp(method, "POST")) {
        const char *r = "HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
        send(fd, r, strlen(r), MSG_NOSIGNAL);
        goto done;
    }

    sb_add(&body, in.s + header_len, in.len - header_len);
    const char *cl = strcasestr(in.s, "\r\nContent-Length:");
    if (strcasestr(in.s, "\r\nTransfer-Encoding: chunked")) {
        sb raw = body, dec = {0};
        size_t pos = 0;
        body = (sb){0};
        for (;;) {
            char *crlf;
            while (!(crlf = raw.s ? memmem(raw.s + pos, raw.len - pos, "\r\n", 2) : NULL))
                if ((n = recv(fd, buf, sizeof buf, 0)) <= 0) goto chunks_done; else sb_add(&raw, buf, (size_t)n);
            size_t size = strtoul(raw.s + pos, NULL, 16);
            pos = (size_t)(crlf - raw.s) + 2;
            if (size == 0) break;
            if (raw.len < pos + size + 2 && read_exact(fd, &raw, pos + size + 2 - raw.len)) goto chunks_done;
            sb_add(&dec, raw.s + pos, size);
            pos += size + 2;
        }
    chunks_done:
        free(raw.s);
        body = dec;
    } else if (cl) {
        size_t want = strtoul(cl + 17, NULL, 10);
        if (body.len < want && read_exact(fd, &body, want - body.len)) goto done;
    }
    if (body.len < 8) {
        const char *r = "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
        send(fd, r, strlen(r), MSG_NOSIGNAL);
        goto done;
    }

    const unsigned char *b = (const unsigned char *)body.s;
    int op = b[2] << 8 | b[3], status, job_id = 0;
    uint32_t request_id = (uint32_t)b[4] << 24 | b[5] << 16 | b[6] << 8 | b[7];
    ipp_job job = { .copies = 0, .duplex = -1, .color = -1 };
    long data = ipp_read_attributes(b, body.len, &job);
    path[strcspn(path, "?")] = 0;
    url_decode(path);
    pthread_mutex_lock(&g_lock);
    size_t base = g_base_path ? strlen(g_base_path) : 0;
    int under_base = g_base_path && !strncmp(path, g_base_path, base);
    pthread_mutex_unlock(&g_lock);
    const char *queue = under_base ? path + base : "";
    if (data < 0) status = 0x0400;
    else if (op != 0x0002) status = 0x0501;
    else status = receive_job(queue, peer, &job, b + data, body.len - (size_t)data, &job_id);

    sb ipp = {0};
    ipp_header(&ipp, b[0], b[1], status, request_id);
    if (status == 0 && job_id) {
        char uri[2300];
        snprintf(uri, sizeof uri, "%s/%d", path, job_id);
        sb_lit(&ipp, "\x02");
        ipp_str(&ipp, 0x45, "job-uri", uri);
        ipp_int(&ipp, 0x21, "job-id", job_id);
        ipp_int(&ipp, 0x23, "job-state", 9);
    }
    sb_lit(&ipp, "\x03");
    sb_printf(&out, "HTTP/1.1 200 OK\r\nContent-Type: application/ipp\r\nContent-Length: %zu\r\nConnection: close\r\n\r\n", ipp.len);
    sb_add(&out, ipp.s, ipp.len);
    free(ipp.s);
    send(fd, out.s, out.len, MSG_NOSIGNAL);
done:
    free(in.s);
    free(body.s);
    free(out.s);
    close(fd);
}

static void *server_loop(void *arg)
{
    int lfd = (int)(intptr_t)arg;
    while (g_running) {
        struct pollfd pfd = { lfd, POLLIN, 0 };
        if (poll(&pfd, 1, 100) != 1) continue;
        struct sockaddr_storage sa;
        socklen_t sl = sizeof sa;
        int fd = accept(lfd, (struct sockaddr *)&sa, &sl);
        if (fd < 0) continue;
        char peer[INET6_ADDRSTRLEN] = "";
        if (sa.ss_family == AF_INET) inet_ntop(AF_INET, &((struct sockaddr_in *)&sa)->sin_addr, peer, sizeof peer);
        else inet_ntop(AF_INET6, &((struct sockaddr_in6 *)&sa)->sin6_addr, peer, sizeof peer);
        handle_client(fd, peer);
    }
    return NULL;
}

EXPORT char *Start(const char *startOptionsJson, CreateJobCallback createJob)
{
    json *j = json_parse(startOptionsJson);
    const char *url = jstr(j, "ippServerUrl"), *path;
    char scheme[16], host[256], msg[300];
    int port = url ? split_url(url, scheme, sizeof scheme, host, sizeof host, &path, 631) : -1;
    if (port <= 0 || !createJob) { json_free(j); return reply(RES_INVALID_ARGUMENT, "ippServerUrl and the callback are required"); }
    if (g_running) { json_free(j); return reply(RES_ERROR, "Already started"); }

    int fd = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    struct sockaddr_in sa = { .sin_family = AF_INET, .sin_port = htons((uint16_t)port) };
    sa.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(fd, (struct sockaddr *)&sa, sizeof sa) || listen(fd, 16)) {
        snprintf(msg, sizeof msg, "Cannot listen on 127.0.0.1:%d: %s", port, strerror(errno));
        close(fd);
        json_free(j);
        return reply(RES_ERROR, msg);
    }
    pthread_mutex_lock(&g_lock);
    free(g_log_path);
    free(g_base_path);
    g_log_path = jstr(j, "logFilePath") ? strdup(jstr(j, "logFilePath")) : NULL;
    g_base_path = malloc(strlen(path) + 2);
    sprintf(g_base_path, path[strlen(path) - 1] == '/' ? "%s" : "%s/", path);
    g_callback = createJob;
    g_listen = fd;
    g_running = 1;
    pthread_mutex_unlock(&g_lock);
    json_free(j);
    pthread_create(&g_thread, NULL, server_loop, (void *)(intptr_t)fd);
    log_line("IPP server listening on 127.0.0.1:%d%s", port, g_base_path);
    return reply(RES_OK, NULL);
}

EXPORT char *Stop(void)
{
    if (g_running) {
        g_running = 0;
        pthread_join(g_thread, NULL);
        close(g_listen);
        g_listen = -1;
        log_line("IPP server stopped");
    }
    pthread_mutex_lock(&g_lock);
    g_callback = NULL;
    pthread_mutex_unlock(&g_lock);
    return reply(RES_OK, NULL);
}

EXPORT char *Configure(const char *dynamicOptionsJson)
{
    json *j = json_parse(dynamicOptionsJson);
    json *list = jget(j, "ippPrinters");
    if (!list || list->type != J_ARR) { json_free(j); return reply(RES_INVALID_ARGUMENT, "ippPrinters is required"); }
    int n = 0;
    for (json *c = list->child; c; c = c->next) n++;
    printer *printers = calloc((size_t)n + 1, sizeof *printers);
    n = 0;
    for (json *c = list->child; c; c = c->next)
        if (jstr(c, "name")) printers[n++] = (printer){ (int)jnum(c, "id", 0), strdup(jstr(c, "name")) };
    json_free(j);

    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < g_printer_count; i++) free(g_printers[i].name);
    free(g_printers);
    g_printers = printers;
    g_printer_count = n;
    pthread_mutex_unlock(&g_lock);
    log_line("Configured %d IPP printers", n);
    return reply(RES_OK, NULL);
}

EXPORT void FreeNativeString(char *p)
{
    free(p);
}

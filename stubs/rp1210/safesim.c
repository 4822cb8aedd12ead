/*
 * Stand-in for the RP1210 CAN adapter driver and the SafeTrak module (J1939 address 0xE8)
 * behind it, built as libSAFESIM.so (the implementation SAFESIM that the stand-in Windows folder
 * names). One bus: every client connected with RP1210_ClientConnect has its own receive queue,
 * and a frame sent on the bus reaches every other client and the module. The module keeps its
 * state in a folder (SAFETRAK_STATE, else the default under stubs/) and answers from it:
 * the module transfer protocol (PGN 0xEF00), J1939 requests, DM7, the transport protocol, the
 * reset frame, and its DM1 broadcast once a second. Snapshots go out at the pace of the
 * throttle the program asks for.
 */
#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#ifndef DEFAULT_STATE
#define DEFAULT_STATE "module"
#endif

#define ERR_INVALID_CLIENT_ID 129
#define ERR_CLIENT_AREA_FULL 131
#define ERR_INVALID_PROTOCOL 136
#define ERR_MESSAGE_TOO_LONG 141
#define ERR_INVALID_COMMAND 144
#define ERR_CLIENT_DISCONNECTED 148
#define ERR_MAX_FILTERS_EXCEEDED 161

#define MAX_CLIENTS 128
#define QUEUE_SIZE 131072
#define MAX_FILTERS 16
#define MAX_PERIODIC 16

#define ECU 0xE8
#define TESTER 0xF9

typedef struct { uint8_t b[24]; int len; } frame_t;

typedef struct {
    int can;                   /* 0 = J1939 fields, 1 = mask/header on the 29-bit identifier */
    int flags;
    uint32_t pgn, mask, header;
    uint8_t prio, sa, da;
} filter_t;

typedef struct {
    int id, interval, len;
    long long next;
    uint8_t msg[32];
} periodic_t;

typedef struct {
    int used;
    frame_t *q;
    int head, tail, count;
    int pass_all, exclusive, nfilters;
    filter_t filters[MAX_FILTERS];
    int timeout_ms;
    periodic_t periodic[MAX_PERIODIC];
    int next_periodic_id;
} client_t;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static client_t clients[MAX_CLIENTS];
static int started;
static long long t0;

/* module state */
static long long reboot_until;       /* offline until this time (ms) */
static long long next_dm1;
static uint8_t *xfer_in;             /* transfer being received */
static int xfer_type, xfer_len, xfer_got;
static uint8_t *reply;               /* answer waiting for the 0x34 request */
static int reply_len, reply_type;
static int reboot_after_reply;        /* "reboot" answers first, then reboots */
static uint8_t *stream;              /* snapshot going out at the pace of its throttle */
static int stream_len, stream_sent, stream_seq, stream_rate;
static int sender = -1, stream_client = -1;  /* the client whose frame the module is handling;
                                               a snapshot stops when its client disconnects */
static uint8_t *tp_data;             /* transport protocol transfer to the tester */
static int tp_len;
static uint32_t tp_pgn;

static long long now_ms(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return (long long)tv.tv_sec * 1000 + tv.tv_usec / 1000;
}

/* ---------- state folder ---------- */

static void state_path(char *out, size_t n, const char *name)
{
    const char *dir = getenv("SAFETRAK_STATE");
    snprintf(out, n, "%s/%s", dir && *dir ? dir : DEFAULT_STATE, name);
}

static uint8_t *load(const char *name, int *len)
{
    char path[1024];
    FILE *f;
    uint8_t *buf;
    long n;
    state_path(path, sizeof path, name);
    *len = 0;
    f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    buf[n] = 0;
    fclose(f);
    *len = (int)n;
    return buf;
}

static int store(const char *name, const uint8_t *data, int len)
{
    char path[1024];
    FILE *f;
    state_path(path, sizeof path, name);
    f = fopen(path, "wb");
    if (!f)
        return 0;
    fwrite(data, 1, len, f);
    fclose(f);
    return 1;
}

/* A "key value" (or "key=value") line of a text file in the state folder. */
static int get_value(const char *file, const char *key, char *out, size_t n)
{
    int len;
    char *text = (char *)load(file, &len), *line, *save = NULL;
    int found = 0;
    if (!text)
        return 0;
    for (line = strtok_r(text, "\r\n", &save); line && !found; line = strtok_r(NULL, "\r\n", &save)) {
        size_t k = strlen(key);
        if (strncmp(line, key, k) == 0 && (line[k] == ' ' || line[k] == '=')) {
            char *v = line + k + 1;
            while (*v == ' ' || *v == '=')
                v++;
            snprintf(out, n, "%s", v);
            found = 1;
        }
    }
    free(text);
    return found;
}

static void set_value(const char *file, const char *key, const char *value)
{
    int len;
    char *text = (char *)load(file, &len), *line, *save = NULL;
    size_t k = strlen(key), cap = (text ? len : 0) + strlen(key) + strlen(value) + 8, used = 0;
    char *out = malloc(cap);
    int done = 0;
    out[0] = 0;
    if (text)
        for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
            if (strncmp(line, key, k) == 0 && (line[k] == ' ' || line[k] == '=')) {
                used += sprintf(out + used, "%s %s\n", key, value);
                done = 1;
            } else
                used += sprintf(out + used, "%s\n", line);
        }
    if (!done)
        used += sprintf(out + used, "%s %s\n", key, value);
    store(file, (uint8_t *)out, (int)used);
    free(out);
    free(text);
}

/* ---------- the bus ---------- */

static uint32_t can_id(const uint8_t *f)
{
    uint32_t pgn = f[4] | (f[5] << 8) | ((f[6] & 3) << 16);
    if (f[5] < 240)
        pgn |= f[9];
    return ((uint32_t)(f[7] & 7) << 26) | (pgn << 8) | f[8];
}

static int passes(client_t *c, const uint8_t *f)
{
    int match = 0;
    if (c->pass_all)
        return 1;
    for (int i = 0; i < c->nfilters && !match; i++) {
        filter_t *fl = &c->filters[i];
        if (fl->can)
            match = (can_id(f) & fl->mask) == (fl->header & fl->mask);
        else {
            uint32_t pgn = f[4] | (f[5] << 8) | (f[6] << 16);
            match = (!(fl->flags & 1) || pgn == fl->pgn) && (!(fl->flags & 2) || (f[7] & 7) == fl->prio)
                    && (!(fl->flags & 4) || f[8] == fl->sa) && (!(fl->flags & 8) || f[9] == fl->da);
        }
    }
    return c->exclusive ? (c->nfilters > 0 && !match) : match;
}

/* Puts a J1939 message (pgn, priority, sa, da, data) on the bus, except to client skip. */
static void bus_send(int skip, uint32_t pgn, int prio, int sa, int da, const uint8_t *data, int len)
{
    uint8_t f[24];
    uint32_t ts = (uint32_t)(now_ms() - t0);
    if (len > 14)
        len = 14;
    f[0] = ts >> 24; f[1] = ts >> 16; f[2] = ts >> 8; f[3] = ts;
    f[4] = pgn; f[5] = pgn >> 8; f[6] = pgn >> 16;
    f[7] = prio; f[8] = sa; f[9] = da;
    memcpy(f + 10, data, len);
    for (int i = 0; i < MAX_CLIENTS; i++) {
        client_t *c = &clients[i];
        if (!c->used || i == skip || !passes(c, f) || c->count >= QUEUE_SIZE)
            continue;
        memcpy(c->q[c->head].b, f, 10 + len);
        c->q[c->head].len = 10 + len;
        c->head = (c->head + 1) % QUEUE_SIZE;
        c->count++;
    }
    pthread_cond_broadcast(&cv);
}

static void ecu_send(uint32_t pgn, int da, const uint8_t *data, int len)
{
    bus_send(-1, pgn, 6, ECU, da, data, len);
}

/* ---------- module: J1939 ---------- */

static void ack(int control, uint32_t pgn)
{
    uint8_t d[8] = { (uint8_t)control, 0xFF, 0xFF, 0xFF, TESTER, (uint8_t)pgn, (uint8_t)(pgn >> 8), (uint8_t)(pgn >> 16) };
    ecu_send(0xE800, TESTER, d, 8);
}

/* Sends a message to da; longer than 8 bytes goes by the transport protocol (RTS to the tester,
 * BAM to everyone). */
static void send_long(uint32_t pgn, int da, const uint8_t *data, int len)
{
    int packets = (len + 6) / 7;
    uint8_t cm[8] = { 0x10, (uint8_t)len, (uint8_t)(len >> 8), (uint8_t)packets, 0xFF, (uint8_t)pgn, (uint8_t)(pgn >> 8), (uint8_t)(pgn >> 16) };
    if (len <= 8) {
        uint8_t d[8];
        memset(d, 0xFF, 8);
        memcpy(d, data, len);
        ecu_send(pgn, da, d, 8);
        return;
    }
    if (da == 0xFF) {
        cm[0] = 0x20;
        ecu_send(0xEC00, 0xFF, cm, 8);
        for (int s = 1; s <= packets; s++) {
            uint8_t dt[8];
            memset(dt, 0xFF, 8);
            dt[0] = (uint8_t)s;
            memcpy(dt + 1, data + (s - 1) * 7, len - (s - 1) * 7 < 7 ? len - (s - 1) * 7 : 7);
            ecu_send(0xEB00, 0xFF, dt, 8);
        }
        return;
    }
    free(tp_data);
    tp_data = malloc(len);
    memcpy(tp_data, data, len);
    tp_len = len;
    tp_pgn = pgn;
    ecu_send(0xEC00, da, cm, 8);
}

/* DM1/DM2 from a DTC list file, lines "SPN FMI OC". */
static int build_dm(const char *file, uint8_t *out)
{
    int len, n = 2;
    char *text = (char *)load(file, &len), *line, *save = NULL;
    out[0] = 0;
    out[1] = 0xFF;
    if (text)
        for (line = strtok_r(text, "\r\n", &save); line && n < 200; line = strtok_r(NULL, "\r\n", &save)) {
            unsigned spn, fmi, oc;
            if (sscanf(line, "%u %u %u", &spn, &fmi, &oc) != 3)
                continue;
            out[n++] = spn;
            out[n++] = spn >> 8;
            out[n++] = ((spn >> 11) & 0xE0) | (fmi & 0x1F);
            out[n++] = oc & 0x7F;
            out[0] = 0x04;  /* amber warning lamp */
        }
    free(text);
    if (n == 2) {
        memset(out + 2, 0, 4);
        out[6] = out[7] = 0xFF;
        n = 8;
    }
    return n;
}

static void address_claimed(void)
{
    uint8_t name[8] = { 0x01, 0x00, 0xE0, 0x05, 0x00, 0x7F, 0x00, 0x80 };
    ecu_send(0xEE00, 0xFF, name, 8);
}

static void reboot(void)
{
    reboot_until = now_ms() + 1500;
    free(tp_data);
    tp_data = NULL;
    free(xfer_in);
    xfer_in = NULL;
}

static void on_request(uint32_t pgn, int from)
{
    uint8_t buf[512];
    char v[5][128];
    int n;
    switch (pgn) {
    case 0xEE00:
        address_claimed();
        break;
    case 0xFDC5:
        get_value("module.txt", "ecu_part", v[0], 128) || (v[0][0] = 0);
        get_value("module.txt", "serial", v[1], 128) || (v[1][0] = 0);
        n = snprintf((char *)buf, sizeof buf, "%s*%s*Cab*SafeTrak*Lanbera*", v[0], v[1]);
        send_long(pgn, from, buf, n);
        break;
    case 0xFEDA:
        get_value("module.txt", "dsp_part", v[0], 128) || (v[0][0] = 0);
        get_value("module.txt", "viop_part", v[1], 128) || (v[1][0] = 0);
        get_value("module.txt", "cal_part", v[2], 128) || (v[2][0] = 0);
        buf[0] = 3;
        n = 1 + snprintf((char *)buf + 1, sizeof buf - 1, "%s*%s*%s*", v[0], v[1], v[2]);
        send_long(pgn, from, buf, n);
        break;
    case 0xFECA:
        send_long(pgn, from, buf, build_dm("dtc_active.txt", buf));
        break;
    case 0xFECB:
        send_long(pgn, from, buf, build_dm("dtc_previous.txt", buf));
        break;
    case 0xFED3:
        store("dtc_active.txt", (const uint8_t *)"", 0);
        ack(0, pgn);
        break;
    case 0xFECC:
        store("dtc_previous.txt", (const uint8_t *)"", 0);
        ack(0, pgn);
        break;
    default:
        ack(1, pgn);
        break;
    }
}

/* DM7: runs the test listed in tests.txt ("id spn fmi value max min") and answers DM8. */
static void on_dm7(const uint8_t *d)
{
    int len;
    char *text = (char *)load("tests.txt", &len), *line, *save = NULL;
    if (text)
        for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
            unsigned id, spn, fmi, value, max, min;
            if (sscanf(line, "%u %u %u %u %u %u", &id, &spn, &fmi, &value, &max, &min) == 6 && id == d[0]) {
                uint8_t r[10] = { (uint8_t)id, (uint8_t)spn, (uint8_t)(spn >> 8), (uint8_t)(((spn >> 11) & 0xE0) | (fmi & 0x1F)),
                                  (uint8_t)value, (uint8_t)(value >> 8), (uint8_t)max, (uint8_t)(max >> 8), (uint8_t)min, (uint8_t)(min >> 8) };
                free(text);
                send_long(0xFED0, TESTER, r, 10);
                return;
            }
        }
    free(text);
    ack(1, 0xE300);
}

/* ---------- module: transfer protocol (PGN 0xEF00) ---------- */

static void xfer_frame(const uint8_t *d, int len)
{
    uint8_t f[8];
    memset(f, 0xFF, 8);
    memcpy(f, d, len);
    ecu_send(0xEF00, TESTER, f, 8);
}

static void xfer_ack(int code)
{
    uint8_t a[3] = { 0x31, 0xFF, (uint8_t)code };
    xfer_frame(a, 3);
}

/* The answer to the next 0x34 request; no data (a stored file, a file the module lacks) is an
 * empty answer. */
static void set_reply(uint8_t *data, int len)
{
    free(reply);
    reply = data ? data : malloc(1);
    reply_len = data ? len : 0;
}

static void set_text_reply(const char *text)
{
    set_reply((uint8_t *)strdup(text), (int)strlen(text));
}

static int module_type_raw_capable(void)
{
    char t[16] = "4";
    get_value("module.txt", "type", t, sizeof t);
    return strcmp(t, "3") == 0 || strcmp(t, "3+") == 0;
}

/* Keeps only the last path element of a name the tester sends. */
static const char *base_name(const char *name)
{
    const char *b = name;
    for (const char *p = name; *p; p++)
        if (*p == '/' || *p == '\\' || *p == ':')
            b = p + 1;
    return b;
}

static void text_command(char *cmd)
{
    char name[128], value[128];
    char dir;
    int amount;
    while (*cmd && isspace((unsigned char)cmd[strlen(cmd) - 1]))
        cmd[strlen(cmd) - 1] = 0;
    if (sscanf(cmd, "get config %127s", name) == 1) {
        if (get_value("config.txt", name, value, sizeof value))
            set_text_reply(value);
        else
            set_text_reply("Invalid parameter\r\n");
    } else if (sscanf(cmd, "set config %127s %127s", name, value) == 2) {
        set_value("config.txt", name, value);
        set_text_reply("OK\r\n");
    } else if (sscanf(cmd, "calNudge %c %d", &dir, &amount) == 2 && strchr("iolr", dir)) {
        const char *key = (dir == 'i' || dir == 'o') ? "nudge_warning" : "nudge_lateral";
        int sign = (dir == 'o' || dir == 'r') ? 1 : -1;
        int cur = 0;
        char out[160];
        if (get_value("config.txt", key, value, sizeof value))
            cur = atoi(value);
        cur += sign * amount;
        snprintf(value, sizeof value, "%d", cur);
        set_value("config.txt", key, value);
        snprintf(out, sizeof out, "calNudge %c %d: %s = %d\r\n", dir, amount, key, cur);
        set_text_reply(out);
    } else if (strcmp(cmd, "reboot") == 0) {
        uint8_t *z = calloc(1, 1);
        set_reply(z, 1);
        reboot_after_reply = 1;
    } else if (sscanf(cmd, "cat %127s", name) == 1) {
        int len;
        uint8_t *data = load(base_name(name), &len);
        if (data)
            set_reply(data, len);
        else
            set_text_reply("No such file\r\n");
    } else
        set_text_reply("Invalid command\r\n");
}

/* Type-0 container: 01 06 len(4) name\0 contents crc(2, high first) over 06..contents, by the
 * CRC-16/CCITT as the program's Crc16Ccitt computes it (polynomial 0x1021, MSB first, from 0). */
static int store_container(const uint8_t *d, int len)
{
    uint16_t table[256], crc = 0;
    int n, namelen;
    if (len < 9 || d[0] != 1 || d[1] != 6)
        return 0;
    for (int i = 0; i < 256; i++) {
        uint16_t t = 0, a = (uint16_t)(i << 8);
        for (int b = 0; b < 8; b++, a <<= 1)
            t = ((t ^ a) & 0x8000) ? (uint16_t)((t << 1) ^ 0x1021) : (uint16_t)(t << 1);
        table[i] = t;
    }
    for (int i = 1; i < len - 2; i++)
        crc = (uint16_t)((crc << 8) ^ table[((crc >> 8) ^ d[i]) & 0xFF]);
    if (((crc >> 8) & 0xFF) != d[len - 2] || (crc & 0xFF) != d[len - 1])
        return 0;
    n = (d[2] << 24) | (d[3] << 16) | (d[4] << 8) | d[5];
    if (n != len - 8)
        return 0;
    namelen = (int)strnlen((const char *)d + 6, n);
    if (namelen == n || namelen == 0)
        return 0;
    return store(base_name((const char *)d + 6), d + 7 + namelen, n - namelen - 1);
}

/* VDR chunk read: 'r', chunk (2), name; answers 253 bytes of nand/NAME from the chunk's offset. */
static void vdr_chunk(const uint8_t *d, int len)
{
    char path[300];
    int size, chunk = (d[1] << 8) | d[2], off = chunk * 253, n, packets;
    uint8_t *data, frame[8], st[3] = { 0x33, 0xFF, 2 };
    snprintf(path, sizeof path, "nand/%.250s", len > 3 ? base_name((const char *)d + 3) : "");
    data = len > 3 ? load(path, &size) : NULL;
    if (!data || off > size || (off == size && size > 0)) {
        st[2] = data ? 1 : 2;   /* past the end of the file, or no such file */
        xfer_frame(st, 3);
        free(data);
        return;
    }
    n = size - off < 253 ? size - off : 253;
    packets = (n + 2 + 5) / 6;
    frame[0] = 0x31; frame[1] = 0; frame[2] = frame[3] = frame[4] = 0; frame[5] = (uint8_t)(n + 2);
    xfer_frame(frame, 6);
    for (int k = 1; k <= packets; k++) {
        memset(frame, 0xFF, 8);
        frame[0] = 0x31;
        frame[1] = (uint8_t)k;
        if (k == 1) {
            frame[2] = d[1];
            frame[3] = d[2];
            memcpy(frame + 4, data + off, n < 4 ? n : 4);
        } else {
            int start = 4 + (k - 2) * 6, m = n - start < 6 ? n - start : 6;
            if (m > 0)
                memcpy(frame + 2, data + off + start, m);
        }
        xfer_frame(frame, 8);
    }
    memset(frame, 0xFF, 8);
    frame[0] = 0x31;
    xfer_frame(frame, 8);
    free(data);
}

static void xfer_done(void)
{
    char name[256];
    int len;
    uint8_t *data;
    switch (xfer_type) {
    case 0:
        set_reply(NULL, 0);
        break;
    case 1:
        text_command((char *)xfer_in);
        break;
    case 2:
    case 3:
        snprintf(name, sizeof name, "snapshot%d.%s", xfer_type,
                 (xfer_len > 0 && xfer_in[0] == 100 && module_type_raw_capable()) ? "raw" : "jpg");
        data = load(name, &len);
        set_reply(data, data ? len : 0);
        stream_rate = 4 * (xfer_len > 1 && xfer_in[1] > 0 ? xfer_in[1] : 1);
        break;
    case 4:
        data = load(base_name((char *)xfer_in), &len);
        set_reply(data, data ? len : 0);
        break;
    }
    reply_type = xfer_type;
}

/* One answer data frame: 31 seq and up to six bytes; seq runs 1..254, then 1. */
static void data_frame(const uint8_t *data, int n, int *seq)
{
    uint8_t f[8];
    memset(f, 0xFF, 8);
    f[0] = 0x31;
    f[1] = (uint8_t)*seq;
    memcpy(f + 2, data, n);
    xfer_frame(f, 8);
    *seq = *seq >= 254 ? 1 : *seq + 1;
}

/* Sends the waiting answer: 31 00 length(4), 31 seq data.. (seq 1..254, then 1), 31 FF. A text
 * answer over 64000 bytes goes in 64000-byte blocks, each after 31 FF and a 31 00 N header. */
static void send_reply(void)
{
    uint8_t f[8];
    int sent = 0, seq = 1, block = (reply_type == 1 && reply_len > 64000) ? 64000 : 0;
    int first = block ? block : reply_len;
    f[0] = 0x31; f[1] = 0;
    f[2] = first >> 24; f[3] = first >> 16; f[4] = first >> 8; f[5] = first;
    xfer_frame(f, 6);
    if (reply_type == 2 || reply_type == 3) {
        /* a snapshot: the clock sends it, throttle x 4 frames every 10 ms */
        free(stream);
        stream = reply;
        stream_len = reply_len;
        stream_sent = 0;
        stream_seq = 1;
        stream_client = sender;
        reply = NULL;
        return;
    }
    while (sent < reply_len) {
        int n = reply_len - sent < 6 ? reply_len - sent : 6;
        if (block && block - sent % block < n)
            n = block - sent % block;   /* a block ends on its own frame */
        if (block && sent > 0 && sent % block == 0) {
            int rest = reply_len - sent < block ? reply_len - sent : block;
            uint8_t e[2] = { 0x31, 0xFF };
            xfer_frame(e, 2);
            f[0] = 0x31; f[1] = 0;
            f[2] = rest >> 24; f[3] = rest >> 16; f[4] = rest >> 8; f[5] = rest;
            xfer_frame(f, 6);
            seq = 1;
        }
        data_frame(reply + sent, n, &seq);
        sent += n;
    }
    f[0] = 0x31; f[1] = 0xFF;
    xfer_frame(f, 2);
}

static void on_transfer(const uint8_t *d)
{
    switch (d[0]) {
    case 0x31:
        free(xfer_in);
        free(stream);
        stream = NULL;
        xfer_type = d[1];
        xfer_len = (d[2] << 24) | (d[3] << 16) | (d[4] << 8) | d[5];
        xfer_got = 0;
        if (xfer_type > 5 || xfer_len < 0 || xfer_len > (1 << 24)) {
            xfer_in = NULL;
            xfer_ack(1);
            return;
        }
        xfer_in = malloc(xfer_len + 1);
        xfer_ack(0);
        break;
    case 0x32:
        if (!xfer_in) {
            xfer_ack(1);
            return;
        }
        for (int i = 0; i < 6 && xfer_got < xfer_len; i++)
            xfer_in[xfer_got++] = d[2 + i];
        xfer_ack(0);
        break;
    case 0x33:
        if (!xfer_in || xfer_got != xfer_len || (xfer_type == 0 && !store_container(xfer_in, xfer_len))) {
            xfer_ack(1);
            return;
        }
        xfer_ack(0);
        xfer_in[xfer_len] = 0;
        if (xfer_type == 5)
            vdr_chunk(xfer_in, xfer_len);
        else
            xfer_done();
        free(xfer_in);
        xfer_in = NULL;
        break;
    case 0x34:
        if (reply)
            send_reply();
        else {
            uint8_t none[2] = { 0x31, 0x01 };
            xfer_frame(none, 2);
        }
        free(reply);
        reply = NULL;
        if (reboot_after_reply) {
            reboot_after_reply = 0;
            reboot();
        }
        break;
    }
}

/* A frame the module receives. */
static void module_receive(const uint8_t *m, int len)
{
    uint32_t pgn = m[0] | (m[1] << 8) | (m[2] << 16);
    int sa = m[4], da = m[5];
    const uint8_t *d = m + 6;
    int n = len - 6;
    if (now_ms() < reboot_until || (da != ECU && da != 0xFF) || n < 1)
        return;
    if (pgn == 0xEF00 && n >= 8 && d[0] == 0x0B) {
        reboot();
        return;
    }
    if (pgn == 0xEF00 && n >= 8 && d[0] >= 0x31 && d[0] <= 0x34) {
        on_transfer(d);
        return;
    }
    if (pgn == 0xEA00 && n >= 3) {
        on_request(d[0] | (d[1] << 8) | (d[2] << 16), sa);
        return;
    }
    if (pgn == 0xE300 && n >= 1) {
        on_dm7(d);
        return;
    }
    if (pgn == 0xEC00 && n >= 8 && tp_data && (uint32_t)(d[5] | (d[6] << 8) | (d[7] << 16)) == tp_pgn) {
        if (d[0] == 0x11) {
            int packets = (tp_len + 6) / 7;
            for (int s = d[2]; s < d[2] + d[1] && s <= packets; s++) {
                uint8_t dt[8];
                int rest = tp_len - (s - 1) * 7;
                memset(dt, 0xFF, 8);
                dt[0] = (uint8_t)s;
                memcpy(dt + 1, tp_data + (s - 1) * 7, rest < 7 ? rest : 7);
                ecu_send(0xEB00, sa, dt, 8);
            }
        } else if (d[0] == 0x13 || d[0] == 0xFF) {
            free(tp_data);
            tp_data = NULL;
        }
    }
}

/* ---------- the clock: reboot, DM1 broadcast, periodic messages, snapshots ---------- */

static void stream_step(void)
{
    uint8_t f[8];
    for (int k = 0; k < stream_rate && stream_sent < stream_len; k++) {
        int n = stream_len - stream_sent < 6 ? stream_len - stream_sent : 6;
        data_frame(stream + stream_sent, n, &stream_seq);
        stream_sent += n;
    }
    if (stream_sent >= stream_len) {
        f[0] = 0x31;
        f[1] = 0xFF;
        xfer_frame(f, 2);
        free(stream);
        stream = NULL;
    }
}

static void *clock_thread(void *arg)
{
    int was_offline = 0;
    (void)arg;
    for (;;) {
        long long t;
        usleep(10000);
        pthread_mutex_lock(&mu);
        t = now_ms();
        if (t < reboot_until)
            was_offline = 1;
        else {
            if (was_offline) {
                was_offline = 0;
                address_claimed();
            }
            if (t >= next_dm1) {
                uint8_t dm[256];
                next_dm1 = t + 1000;
                send_long(0xFECA, 0xFF, dm, build_dm("dtc_active.txt", dm));
            }
        }
        if (stream)
            stream_step();
        for (int i = 0; i < MAX_CLIENTS; i++)
            for (int k = 0; clients[i].used && k < MAX_PERIODIC; k++) {
                periodic_t *p = &clients[i].periodic[k];
                if (p->id && t >= p->next) {
                    p->next = t + p->interval;
                    bus_send(i, p->msg[0] | (p->msg[1] << 8) | (p->msg[2] << 16), p->msg[3] & 7, p->msg[4], p->msg[5], p->msg + 6, p->len - 6);
                    module_receive(p->msg, p->len);
                }
            }
        pthread_mutex_unlock(&mu);
    }
    return NULL;
}

/* ---------- RP1210 exports ---------- */

short RP1210_ClientConnect(unsigned int hwnd, short device, const char *protocol, int tx, int rx, short packetize)
{
    int id;
    (void)hwnd; (void)device; (void)tx; (void)rx; (void)packetize;
    if (!protocol || strncasecmp(protocol, "J1939", 5) != 0)
        return ERR_INVALID_PROTOCOL;
    pthread_mutex_lock(&mu);
    if (!started) {
        pthread_t th;
        started = 1;
        t0 = now_ms();
        pthread_create(&th, NULL, clock_thread, NULL);
        pthread_detach(th);
    }
    for (id = 0; id < MAX_CLIENTS && clients[id].used; id++)
        ;
    if (id == MAX_CLIENTS) {
        pthread_mutex_unlock(&mu);
        return ERR_CLIENT_AREA_FULL;
    }
    memset(&clients[id], 0, sizeof clients[id]);
    clients[id].used = 1;
    clients[id].q = malloc(sizeof(frame_t) * QUEUE_SIZE);
    clients[id].timeout_ms = 1000;
    clients[id].next_periodic_id = 1;
    pthread_mutex_unlock(&mu);
    return (short)id;
}

short RP1210_ClientDisconnect(short id)
{
    if (id < 0 || id >= MAX_CLIENTS)
        return ERR_INVALID_CLIENT_ID;
    pthread_mutex_lock(&mu);
    if (!clients[id].used) {
        pthread_mutex_unlock(&mu);
        return ERR_INVALID_CLIENT_ID;
    }
    free(clients[id].q);
    memset(&clients[id], 0, sizeof clients[id]);
    if (stream && stream_client == id) {
        free(stream);
        stream = NULL;
    }
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    return 0;
}

short RP1210_SendMessage(short id, const uint8_t *msg, short len, short notify, short block)
{
    (void)notify; (void)block;
    if (id < 0 || id >= MAX_CLIENTS || !clients[id].used)
        return ERR_INVALID_CLIENT_ID;
    if (len < 6 || len > 6 + 1785)
        return ERR_MESSAGE_TOO_LONG;
    pthread_mutex_lock(&mu);
    bus_send(id, msg[0] | (msg[1] << 8) | (msg[2] << 16), msg[3] & 7, msg[4], msg[5], msg + 6, len - 6);
    sender = id;
    module_receive(msg, len);
    sender = -1;
    pthread_mutex_unlock(&mu);
    return 0;
}

short RP1210_ReadMessage(short id, uint8_t *buf, short size, short block)
{
    client_t *c;
    int n;
    if (id < 0 || id >= MAX_CLIENTS)
        return ERR_INVALID_CLIENT_ID;
    pthread_mutex_lock(&mu);
    c = &clients[id];
    if (!c->used) {
        pthread_mutex_unlock(&mu);
        return ERR_CLIENT_DISCONNECTED;
    }
    if (c->count == 0 && block) {
        struct timespec ts;
        clock_gettime(CLOCK_REALTIME, &ts);
        ts.tv_sec += c->timeout_ms / 1000;
        ts.tv_nsec += (long)(c->timeout_ms % 1000) * 1000000;
        if (ts.tv_nsec >= 1000000000) {
            ts.tv_sec++;
            ts.tv_nsec -= 1000000000;
        }
        while (c->used && c->count == 0)
            if (pthread_cond_timedwait(&cv, &mu, &ts) != 0)
                break;
    }
    if (!c->used || c->count == 0) {
        pthread_mutex_unlock(&mu);
        return 0;
    }
    n = c->q[c->tail].len < size ? c->q[c->tail].len : size;
    if (n > 0)
        memcpy(buf, c->q[c->tail].b, n);
    c->tail = (c->tail + 1) % QUEUE_SIZE;
    c->count--;
    pthread_mutex_unlock(&mu);
    return (short)n;
}

short RP1210_SendCommand(short cmd, short id, uint8_t *data, short len)
{
    client_t *c;
    short r = 0;
    if (id < 0 || id >= MAX_CLIENTS || !clients[id].used)
        return ERR_INVALID_CLIENT_ID;
    pthread_mutex_lock(&mu);
    c = &clients[id];
    switch (cmd) {
    case 3:   /* set all filter states to pass */
        c->pass_all = 1;
        c->nfilters = 0;
        break;
    case 17:  /* set all filter states to discard */
        c->pass_all = 0;
        c->nfilters = 0;
        break;
    case 4:   /* J1939 filter: flags, PGN(3), priority, source, destination */
    case 5:   /* CAN filter: address type, mask(4), header(4) */
    case 9:   /* ISO15765 filter: address type, mask, header (4 or 5 bytes each) */
        if (c->nfilters >= MAX_FILTERS)
            r = ERR_MAX_FILTERS_EXCEEDED;
        else if (len < (cmd == 4 ? 7 : 9))
            r = ERR_INVALID_COMMAND;
        else {
            filter_t *f = &c->filters[c->nfilters++];
            int w = (cmd == 9 && len >= 11 && (data[0] & 2)) ? 5 : 4;
            memset(f, 0, sizeof *f);
            if (cmd == 4) {
                f->flags = data[0];
                f->pgn = data[1] | (data[2] << 8) | (data[3] << 16);
                f->prio = data[4];
                f->sa = data[5];
                f->da = data[6];
            } else {
                f->can = 1;
                f->mask = (data[1] << 24) | (data[2] << 16) | (data[3] << 8) | data[4];
                f->header = (data[1 + w] << 24) | (data[2 + w] << 16) | (data[3 + w] << 8) | data[4 + w];
            }
            c->pass_all = 0;
        }
        break;
    case 24: case 25: case 26: case 32:  /* filter type: inclusive / exclusive */
        if (len < 1)
            r = ERR_INVALID_COMMAND;
        else
            c->exclusive = data[0] == 1;
        break;
    case 7: case 14: case 34:  /* J1708 list, generic (ISO9141), flow control: no such frames on this bus */
        break;
    case 215: /* blocking timeout: multiplier, divisor ... product in ms */
        if (len < 2)
            r = ERR_INVALID_COMMAND;
        else
            c->timeout_ms = data[0] * data[1];
        break;
    case 20: case 21: case 22: case 33: /* periodic broadcast list */
        if (len >= 5 && data[0] == 1) {
            int k, mlen = data[3] | (data[4] << 8);
            for (k = 0; k < MAX_PERIODIC && c->periodic[k].id; k++)
                ;
            if (k == MAX_PERIODIC || mlen < 6 || mlen > 32 || len < 5 + mlen)
                r = ERR_INVALID_COMMAND;
            else {
                periodic_t *p = &c->periodic[k];
                p->id = c->next_periodic_id++;
                p->interval = (data[1] | (data[2] << 8)) ? (data[1] | (data[2] << 8)) : 1;
                p->len = mlen;
                p->next = now_ms();
                memcpy(p->msg, data + 5, mlen);
                data[0] = (uint8_t)p->id;
            }
        } else if (len >= 2 && data[0] == 4) {
            for (int k = 0; k < MAX_PERIODIC; k++)
                if (c->periodic[k].id == data[1])
                    c->periodic[k].id = 0;
        } else if (len >= 1 && data[0] == 3)
            memset(c->periodic, 0, sizeof c->periodic);
        else
            r = ERR_INVALID_COMMAND;
        break;
    default:
        r = ERR_INVALID_COMMAND;
        break;
    }
    pthread_mutex_unlock(&mu);
    return r;
}

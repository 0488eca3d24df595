/* Stand-in for the native IoT hub device agent library (iothubAgent), whose exports 004 AgentWrapper's Wrapper binds by name.
 *
 * The real library is a device-side agent of a cloud IoT hub that these machines lack. This one keeps the
 * agent's state, answers every export the wrapper loads (cdecl, with the signatures of the wrapper's delegates)
 * and calls the callbacks the wrapper registers, on this machine only: it makes no network connection to any
 * address, and a proxy it is given is only kept.
 *
 * Settings (environment variables, read by iothubAgent_init):
 *   IOTHUBAGENT_FOLDER             the agent's folder (default: the folder "iothubAgent-data" beside this library)
 *   IOTHUBAGENT_POLL_MS            how often the inbox is looked at, in ms (default 200)
 *   IOTHUBAGENT_LATENCY_MS         time from a send or an upload to its confirmation, in ms (default 20)
 *   IOTHUBAGENT_MAX_MESSAGE_BYTES  the largest message accepted (default 262144, the IoT hub's device-to-cloud
 *                                  limit); a larger one is refused with IOTHUBAGENT_INVALID_SIZE
 *
 * The agent's folder:
 *   sent/      each message sent, once confirmed: <seq>_<message id>.msg holds the payload bytes, and
 *              <seq>_<message id>.properties its properties (name=value lines) when it has any; a fragment is
 *              <seq>_<message id>.fragment<n>[.final].msg
 *   blobs/     each blob uploaded: <seq>_<remote name, with '/' and '\' as '_'>
 *   inbox/     a file dropped here is delivered to the message-received callback as a cloud-to-device message
 *              (payload = the file's bytes, message id = the file's name) while the agent is running and
 *              connected; names starting with '.' are skipped, so write ".name" and rename it when complete
 *   received/  inbox files the callback accepted (returned IOTHUBAGENT_OK); rejected/ the others
 *   offline    while a file of this name is in the folder, the network is down: a running agent reports the
 *              connection lost (DISCONNECTED, IOTHUBAGENT_CONNECTION_NO_NETWORK) and holds what it is given
 *              unconfirmed; when the file is removed it reports CONNECTED again and goes on (seen each poll)
 *
 * Behaviour:
 *   init: SHUTDOWN -> STOPPED, starts the agent's thread. start(connection string): STOPPED -> RUNNING; the
 *   connection is reported CONNECTED when the string names HostName, DeviceId and a key (SharedAccessKey,
 *   SharedAccessSignature or x509=true), otherwise DISCONNECTED with IOTHUBAGENT_CONNECTION_BAD_CREDENTIALS.
 *   Sends and uploads are queued; while connected each is recorded and confirmed with IOTHUBAGENT_OK after the
 *   latency. stop: RUNNING -> STOPPED, what is still queued is confirmed with IOTHUBAGENT_DESTROY (not recorded),
 *   then DISCONNECTED is reported. shutdown: -> SHUTDOWN, stops the thread. A call the state does not allow
 *   answers IOTHUBAGENT_ILLEGAL_STATE. Bootstrap needs the cloud's bootstrap service: it answers IOTHUBAGENT_KO.
 *   The device-management callbacks (reboot, set time, connectivity, reported state, firmware update) are kept;
 *   no cloud asks for them here, so they are never called.
 *   Each call and event is logged through the log callback at the level set by iothubAgent_setLoggerLevel
 *   (TRACE < DEBUG < INFO < ERROR; DISABLED logs nothing; INFO until set).
 *   Callbacks are called without any lock held; the state-change callback from the caller's thread, the others
 *   from the agent's thread.
 *
 * Build: gcc -shared -fPIC -pthread -o iothubAgent.dll iothubAgent.c   (the build of 004 AgentWrapper does this)
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- the wrapper's enums (004 enums.cs and siblings) ---- */
enum { IOTHUBAGENT_CONNECTED, IOTHUBAGENT_DISCONNECTED };
enum {
    IOTHUBAGENT_OK, IOTHUBAGENT_KO, IOTHUBAGENT_INVALID_ARG, IOTHUBAGENT_NOT_ENOUGH_MEMORY, IOTHUBAGENT_INVALID_SIZE,
    IOTHUBAGENT_DESTROY, IOTHUBAGENT_TIMEOUT, IOTHUBAGENT_ABANDON, IOTHUBAGENT_REJECT, IOTHUBAGENT_ILLEGAL_STATE
};
enum { IOTHUBAGENT_SHUTDOWN, IOTHUBAGENT_STOPPED, IOTHUBAGENT_RUNNING };
enum {
    IOTHUBAGENT_LOGGER_LEVEL_DEBUG, IOTHUBAGENT_LOGGER_LEVEL_INFO, IOTHUBAGENT_LOGGER_LEVEL_ERROR,
    IOTHUBAGENT_LOGGER_LEVEL_DISABLED, IOTHUBAGENT_LOGGER_LEVEL_TRACE
};
enum {
    IOTHUBAGENT_CONNECTION_OK, IOTHUBAGENT_CONNECTION_EXPIRED_SAS_TOKEN, IOTHUBAGENT_CONNECTION_DEVICE_DISABLED,
    IOTHUBAGENT_CONNECTION_BAD_CREDENTIALS, IOTHUBAGENT_CONNECTION_RETRY_EXPIRED, IOTHUBAGENT_CONNECTION_NO_NETWORK,
    IOTHUBAGENT_CONNECTION_COMMUNICATION_ERROR, IOTHUBAGENT_CONNECTION_UNKNOWN
};

/* ---- the wrapper's structs (004 AgentStructs.cs), laid out as the marshaller lays them out ---- */
typedef struct { const char *Id; } AgentMessageId;
typedef struct AgentMessagePropertyNode {
    const char *property;
    const char *value;
    struct AgentMessagePropertyNode *next;
} AgentMessagePropertyNode;
typedef struct {
    void *payload;
    uint32_t size;
    AgentMessageId id;
    AgentMessagePropertyNode *properties;
} AgentMessage;
typedef struct { const char *host_address; int32_t port; const char *username; const char *password; } ProxyConfiguration;
typedef struct { const char *countryCode; const char *zoneName; } DeviceTimeZone;
typedef struct {
    const char *manufacturer, *modelNumber, *serialNumber, *firmwareVersion, *hardwareVersion, *softwareVersion;
    int32_t networkBearer;
    const char *APN, *IMSI;
    DeviceTimeZone timeZone;
} DeviceInfo;
typedef struct { const char *bootstrapServiceURL; const char *deviceEndpointId; const char *bootstrapKey; } BootstrapPSKServiceCredentials;
typedef struct { const char *bootstrapServiceURL; const char *deviceEndpointId; void *getCertCbk; } BootstrapCertServiceCredentials;

/* ---- the wrapper's callback delegates ---- */
typedef void (*LogReceived)(int32_t lvl, const char *fileName, int32_t line, const char *logString);
typedef void (*OnStateChangedCbk)(int32_t state);
typedef void (*AgentSendConfirmationCbk)(AgentMessageId id, int32_t err);
typedef int32_t (*AgentMessageReceivedCbk)(AgentMessage *message);
typedef void (*FileUploadCbk)(const char *remoteName, int32_t err);
typedef void (*ExecuteConnectionStatus)(int32_t status, int32_t reason);
typedef void (*ReportedStateCbk)(int32_t statusCode);
typedef void (*GetDataCallback)(int32_t result, unsigned char **data, size_t *size, void *context);
typedef void *AnyCbk;

/* ---- agent state ---- */
typedef enum { EV_CONNECTION, EV_SEND, EV_UPLOAD, EV_UPLOAD_BLOCKS } EventKind;
typedef struct Event {
    EventKind kind;
    struct Event *next;
    long long due;            /* ms, monotonic */
    int destroyed;            /* the agent stopped before it was done */
    int status, reason;       /* EV_CONNECTION */
    char *id;                 /* EV_SEND */
    unsigned char *payload;   /* EV_SEND, EV_UPLOAD */
    size_t size;
    char *properties;         /* EV_SEND: name=value lines, or NULL */
    long fragment;            /* EV_SEND: -1 for a whole message */
    int final;
    char *remote;             /* EV_UPLOAD, EV_UPLOAD_BLOCKS */
    GetDataCallback getData;  /* EV_UPLOAD_BLOCKS */
    void *context;
} Event;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_wake;           /* waits on CLOCK_MONOTONIC; made once */
static pthread_once_t g_wakeOnce = PTHREAD_ONCE_INIT;
static int g_state = IOTHUBAGENT_SHUTDOWN;
static int g_connected;
static int g_credentialsOk;             /* the connection string of the last start was complete */
static int g_loggerLevel = IOTHUBAGENT_LOGGER_LEVEL_INFO;
static int g_quit;
static int g_threadRunning;
static pthread_t g_thread;
static Event *g_head, *g_tail;
static unsigned long g_sequence;
static char g_folder[PATH_MAX];
static long g_pollMs = 200, g_latencyMs = 20, g_maxMessageBytes = 262144;
static char *g_proxyHost;
static int g_proxyPort;

static LogReceived g_logCbk;
static OnStateChangedCbk g_stateCbk;
static AgentSendConfirmationCbk g_confirmCbk;
static AgentMessageReceivedCbk g_messageCbk;
static FileUploadCbk g_blobCbk;
static ExecuteConnectionStatus g_connectionCbk;
static ReportedStateCbk g_reportedStateCbk;
static AnyCbk g_rebootCbk, g_setTimeCbk, g_connectivityCbk, g_fwCheckCbk, g_fwDownloadCbk, g_fwInstallCbk;
static char *g_timeServiceUrl;

static const char *const StateNames[] = { "IOTHUBAGENT_SHUTDOWN", "IOTHUBAGENT_STOPPED", "IOTHUBAGENT_RUNNING" };

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* TRACE < DEBUG < INFO < ERROR; DISABLED logs nothing. */
static int level_rank(int level)
{
    switch (level) {
    case IOTHUBAGENT_LOGGER_LEVEL_TRACE: return 0;
    case IOTHUBAGENT_LOGGER_LEVEL_DEBUG: return 1;
    case IOTHUBAGENT_LOGGER_LEVEL_INFO: return 2;
    case IOTHUBAGENT_LOGGER_LEVEL_ERROR: return 3;
    default: return 99;
    }
}

/* Logs through the log callback at the level set by iothubAgent_setLoggerLevel. The wrapper (004 AgentService)
 * writes the level's name (LoggerLevelEnum, e.g. IOTHUBAGENT_LOGGER_LEVEL_INFO) into the text it passes on, which
 * is where 008's IotAgentAdapter reads the level from. Called without the lock held. */
static void log_at(int level, int line, const char *format, ...)
{
    char text[1024];
    int threshold;
    va_list args;
    LogReceived cbk;

    pthread_mutex_lock(&g_lock);
    cbk = g_logCbk;
    threshold = g_loggerLevel;
    pthread_mutex_unlock(&g_lock);
    if (cbk == NULL || threshold == IOTHUBAGENT_LOGGER_LEVEL_DISABLED || level_rank(level) < level_rank(threshold)) return;

    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    cbk(level, "iothubAgent.c", line, text);
}
#define LOG(level, ...) log_at(level, __LINE__, __VA_ARGS__)

static void change_state(int state)   /* call without the lock held */
{
    OnStateChangedCbk cbk;
    pthread_mutex_lock(&g_lock);
    g_state = state;
    cbk = g_stateCbk;
    pthread_mutex_unlock(&g_lock);
    LOG(IOTHUBAGENT_LOGGER_LEVEL_INFO, "agent state %s", StateNames[state]);
    if (cbk) cbk(state);
}

static char *dup_or_null(const char *s) { return s ? strdup(s) : NULL; }

static long setting(const char *name, long fallback)
{
    const char *v = getenv(name);
    char *end;
    long n;
    if (v == NULL || *v == '\0') return fallback;
    n = strtol(v, &end, 10);
    return (*end == '\0' && n >= 0) ? n : fallback;
}

static int make_dirs(const char *path)
{
    char buf[PATH_MAX];
    size_t i, len = strlen(path);
    if (len == 0 || len >= sizeof buf) return -1;
    memcpy(buf, path, len + 1);
    for (i = 1; i <= len; i++) {
        if (buf[i] == '/' || buf[i] == '\0') {
            char c = buf[i];
            buf[i] = '\0';
            if (mkdir(buf, 0777) != 0 && errno != EEXIST) return -1;
            buf[i] = c;
        }
    }
    return 0;
}

static void sub_path(char *out, size_t outSize, const char *sub, const char *name)
{
    if (name) snprintf(out, outSize, "%s/%s/%s", g_folder, sub, name);
    else snprintf(out, outSize, "%s/%s", g_folder, sub);
}

/* A name safe as one path component. */
static void safe_name(char *out, size_t outSize, const char *name)
{
    size_t i;
    for (i = 0; name[i] && i + 1 < outSize; i++) {
        char c = name[i];
        out[i] = (c == '/' || c == '\\' || (i == 0 && c == '.')) ? '_' : c;
    }
    out[i] = '\0';
}

static int write_file(const char *path, const void *data, size_t size, const char *mode)
{
    FILE *f = fopen(path, mode);
    int ok;
    if (f == NULL) return -1;
    ok = size == 0 || fwrite(data, 1, size, f) == size;
    return (fclose(f) == 0 && ok) ? 0 : -1;
}

/* ---- the agent's queue ---- */
static void enqueue(Event *e)   /* with the lock held */
{
    e->next = NULL;
    if (g_tail) g_tail->next = e; else g_head = e;
    g_tail = e;
    pthread_cond_signal(&g_wake);
}

static void free_event(Event *e)
{
    free(e->id);
    free(e->payload);
    free(e->properties);
    free(e->remote);
    free(e);
}

/* Queues an event while the agent runs; otherwise frees it and refuses. */
static int32_t submit(Event *e)
{
    pthread_mutex_lock(&g_lock);
    if (g_state != IOTHUBAGENT_RUNNING) {
        pthread_mutex_unlock(&g_lock);
        free_event(e);
        return IOTHUBAGENT_ILLEGAL_STATE;
    }
    e->due = now_ms() + g_latencyMs;
    enqueue(e);
    pthread_mutex_unlock(&g_lock);
    return IOTHUBAGENT_OK;
}

static void destroy_pending(void)   /* with the lock held */
{
    Event *e;
    for (e = g_head; e; e = e->next)
        if (e->kind != EV_CONNECTION) e->destroyed = 1;
}

static int record_send(Event *e, unsigned long seq)
{
    char name[256], file[320];
    char path[PATH_MAX + 600];
    safe_name(name, sizeof name, e->id);
    if (e->fragment >= 0)
        snprintf(file, sizeof file, "%06lu_%s.fragment%ld%s.msg", seq, name, e->fragment, e->final ? ".final" : "");
    else
        snprintf(file, sizeof file, "%06lu_%s.msg", seq, name);
    sub_path(path, sizeof path, "sent", file);
    if (write_file(path, e->payload, e->size, "wb") != 0) return -1;
    if (e->properties) {
        snprintf(file, sizeof file, "%06lu_%s.properties", seq, name);
        sub_path(path, sizeof path, "sent", file);
        if (write_file(path, e->properties, strlen(e->properties), "wb") != 0) return -1;
    }
    return 0;
}

static void upload_path(char *path, size_t pathSize, const char *remote, unsigned long seq)
{
    char name[256], file[300];
    safe_name(name, sizeof name, remote);
    snprintf(file, sizeof file, "%06lu_%s", seq, name);
    sub_path(path, pathSize, "blobs", file);
}

/* Runs one event, without the lock held. */
static void run_event(Event *e, unsigned long seq)
{
    char path[PATH_MAX + 600];
    int err;

    switch (e->kind) {
    case EV_CONNECTION: {
        ExecuteConnectionStatus cbk;
        pthread_mutex_lock(&g_lock);
        cbk = g_connectionCbk;
        pthread_mutex_unlock(&g_lock);
        LOG(IOTHUBAGENT_LOGGER_LEVEL_INFO, "connection %s (reason %d)",
            e->status == IOTHUBAGENT_CONNECTED ? "IOTHUBAGENT_CONNECTED" : "IOTHUBAGENT_DISCONNECTED", e->reason);
        if (cbk) cbk(e->status, e->reason);
        break;
    }
    case EV_SEND: {
        AgentSendConfirmationCbk cbk;
        AgentMessageId id;
        err = IOTHUBAGENT_DESTROY;
        if (!e->destroyed) err = record_send(e, seq) == 0 ? IOTHUBAGENT_OK : IOTHUBAGENT_KO;
        if (err == IOTHUBAGENT_KO) LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "could not record message %s in %s/sent", e->id, g_folder);
        else LOG(IOTHUBAGENT_LOGGER_LEVEL_DEBUG, "message %s %s", e->id, err == IOTHUBAGENT_OK ? "sent" : "destroyed");
        pthread_mutex_lock(&g_lock);
        cbk = g_confirmCbk;
        pthread_mutex_unlock(&g_lock);
        id.Id = e->id;
        if (cbk) cbk(id, err);
        break;
    }
    case EV_UPLOAD: {
        FileUploadCbk cbk;
        err = IOTHUBAGENT_DESTROY;
        if (!e->destroyed) {
            upload_path(path, sizeof path, e->remote, seq);
            err = write_file(path, e->payload, e->size, "wb") == 0 ? IOTHUBAGENT_OK : IOTHUBAGENT_KO;
        }
        LOG(err == IOTHUBAGENT_KO ? IOTHUBAGENT_LOGGER_LEVEL_ERROR : IOTHUBAGENT_LOGGER_LEVEL_DEBUG,
            "blob %s %s", e->remote, err == IOTHUBAGENT_OK ? "uploaded" : err == IOTHUBAGENT_KO ? "could not be recorded" : "destroyed");
        pthread_mutex_lock(&g_lock);
        cbk = g_blobCbk;
        pthread_mutex_unlock(&g_lock);
        if (cbk) cbk(e->remote, err);
        break;
    }
    case EV_UPLOAD_BLOCKS: {
        /* Asks the caller for blocks until it gives none, then reports the result with NULL data and size. */
        unsigned char *data;
        size_t size;
        FILE *f = NULL;
        err = IOTHUBAGENT_DESTROY;
        if (!e->destroyed) {
            upload_path(path, sizeof path, e->remote, seq);
            f = fopen(path, "wb");
            err = f ? IOTHUBAGENT_OK : IOTHUBAGENT_KO;
            while (f) {
                data = NULL;
                size = 0;
                e->getData(IOTHUBAGENT_OK, &data, &size, e->context);
                if (data == NULL || size == 0) break;
                if (fwrite(data, 1, size, f) != size) { err = IOTHUBAGENT_KO; break; }
            }
            if (f && fclose(f) != 0) err = IOTHUBAGENT_KO;
        }
        LOG(err == IOTHUBAGENT_KO ? IOTHUBAGENT_LOGGER_LEVEL_ERROR : IOTHUBAGENT_LOGGER_LEVEL_DEBUG,
            "blob %s %s", e->remote, err == IOTHUBAGENT_OK ? "uploaded" : err == IOTHUBAGENT_KO ? "could not be recorded" : "destroyed");
        e->getData(err, NULL, NULL, e->context);
        break;
    }
    }
}

static int is_offline(void)
{
    char path[PATH_MAX + 16];
    struct stat st;
    sub_path(path, sizeof path, "offline", NULL);
    return stat(path, &st) == 0;
}

/* While the file "offline" is in the agent's folder the network is down: a running agent reports the connection
 * lost (IOTHUBAGENT_CONNECTION_NO_NETWORK) and holds what it is given; once the file is gone it reports the
 * connection back and goes on. Runs on the agent's thread. */
static void check_link(void)
{
    int offline = is_offline(), changed;
    ExecuteConnectionStatus cbk;

    pthread_mutex_lock(&g_lock);
    changed = g_state == IOTHUBAGENT_RUNNING && g_credentialsOk && !g_quit && offline == g_connected;
    if (changed) g_connected = !offline;
    cbk = g_connectionCbk;
    pthread_mutex_unlock(&g_lock);
    if (!changed) return;
    LOG(IOTHUBAGENT_LOGGER_LEVEL_INFO, "connection %s", offline ? "IOTHUBAGENT_DISCONNECTED: the network is down" : "IOTHUBAGENT_CONNECTED again");
    if (cbk) cbk(offline ? IOTHUBAGENT_DISCONNECTED : IOTHUBAGENT_CONNECTED, offline ? IOTHUBAGENT_CONNECTION_NO_NETWORK : IOTHUBAGENT_CONNECTION_OK);
}

/* Delivers the files of the inbox to the message-received callback, oldest name first. */
static void poll_inbox(void)
{
    char inbox[PATH_MAX + 16], path[PATH_MAX + 600], moved[PATH_MAX + 600];
    struct dirent **names = NULL;
    int n, i;

    pthread_mutex_lock(&g_lock);
    n = g_state == IOTHUBAGENT_RUNNING && g_connected && !g_quit && g_messageCbk != NULL;
    pthread_mutex_unlock(&g_lock);
    if (!n) return;

    sub_path(inbox, sizeof inbox, "inbox", NULL);
    n = scandir(inbox, &names, NULL, alphasort);
    for (i = 0; i < n; i++) {
        const char *name = names[i]->d_name;
        struct stat st;
        FILE *f;
        AgentMessage m;
        AgentMessageReceivedCbk cbk;
        int result = IOTHUBAGENT_KO, deliver;

        pthread_mutex_lock(&g_lock);
        cbk = g_messageCbk;
        deliver = g_state == IOTHUBAGENT_RUNNING && g_connected && !g_quit && cbk != NULL;
        pthread_mutex_unlock(&g_lock);

        snprintf(path, sizeof path, "%s/%s", inbox, name);
        if (deliver && name[0] != '.' && stat(path, &st) == 0 && S_ISREG(st.st_mode) && (f = fopen(path, "rb")) != NULL) {
            memset(&m, 0, sizeof m);
            m.payload = malloc(st.st_size > 0 ? (size_t)st.st_size : 1);
            m.size = (uint32_t)fread(m.payload, 1, (size_t)st.st_size, f);
            fclose(f);
            m.id.Id = name;
            LOG(IOTHUBAGENT_LOGGER_LEVEL_DEBUG, "message %s received (%u bytes)", name, m.size);
            result = cbk(&m);
            free(m.payload);
            snprintf(moved, sizeof moved, "%s/%s/%s", g_folder, result == IOTHUBAGENT_OK ? "received" : "rejected", name);
            if (rename(path, moved) != 0) unlink(path);
            if (result != IOTHUBAGENT_OK) LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "message %s rejected (%d)", name, result);
        }
        free(names[i]);
    }
    free(names);
}

static void *agent_thread(void *unused)
{
    long long nextPoll = 0;
    (void)unused;

    pthread_mutex_lock(&g_lock);
    for (;;) {
        long long now = now_ms();
        Event *e = g_head;
        int ready = e && (e->destroyed || e->kind == EV_CONNECTION || (g_connected && e->due <= now));

        if (ready) {
            unsigned long seq = ++g_sequence;
            g_head = e->next;
            if (g_head == NULL) g_tail = NULL;
            pthread_mutex_unlock(&g_lock);
            run_event(e, seq);
            free_event(e);
            pthread_mutex_lock(&g_lock);
            continue;
        }
        if (g_quit) break;
        if (now >= nextPoll) {
            pthread_mutex_unlock(&g_lock);
            check_link();
            poll_inbox();
            pthread_mutex_lock(&g_lock);
            nextPoll = now_ms() + g_pollMs;
            continue;
        }
        {
            long long until = nextPoll;
            struct timespec ts;
            if (e && g_connected && e->due < until) until = e->due;
            ts.tv_sec = until / 1000;
            ts.tv_nsec = (until % 1000) * 1000000;
            pthread_cond_timedwait(&g_wake, &g_lock, &ts);
        }
    }
    pthread_mutex_unlock(&g_lock);
    return NULL;
}

static void default_folder(char *out, size_t outSize)
{
    Dl_info info;
    const char *slash;
    if (dladdr((void *)&default_folder, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/')) != NULL)
        snprintf(out, outSize, "%.*s/iothubAgent-data", (int)(slash - info.dli_fname), info.dli_fname);
    else
        snprintf(out, outSize, "iothubAgent-data");
}

static void make_wake(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&g_wake, &attr);
    pthread_condattr_destroy(&attr);
}

/* Whether the connection string names a hub, a device and a key, as the IoT hub requires. */
static int credentials_complete(const char *cs)
{
    int host = 0, device = 0, key = 0;
    const char *p = cs;
    while (p && *p) {
        const char *end = strchr(p, ';');
        size_t len = end ? (size_t)(end - p) : strlen(p);
        const char *eq = memchr(p, '=', len);
        if (eq && eq + 1 < p + len) {
            size_t klen = (size_t)(eq - p);
#define KEY(k) (klen == sizeof(k) - 1 && strncmp(p, k, klen) == 0)
            if (KEY("HostName")) host = 1;
            else if (KEY("DeviceId")) device = 1;
            else if (KEY("SharedAccessKey") || KEY("SharedAccessSignature")) key = 1;
            else if (KEY("x509") && (p + len) - (eq + 1) == 4 && strncmp(eq + 1, "true", 4) == 0) key = 1;
#undef KEY
        }
        p = end ? end + 1 : NULL;
    }
    return host && device && key;
}

/* ---- exports ---- */

EXPORT void _iothubAgent_logger_setLogEventCallBack(LogReceived cbk)
{
    pthread_mutex_lock(&g_lock);
    g_logCbk = cbk;
    pthread_mutex_unlock(&g_lock);
}

EXPORT void iothubAgent_setLoggerLevel(int32_t level)
{
    if (level < IOTHUBAGENT_LOGGER_LEVEL_DEBUG || level > IOTHUBAGENT_LOGGER_LEVEL_TRACE) return;
    pthread_mutex_lock(&g_lock);
    g_loggerLevel = level;
    pthread_mutex_unlock(&g_lock);
}

EXPORT int32_t iothubAgent_init(void)
{
    const char *folder = getenv("IOTHUBAGENT_FOLDER");
    static const char *const subs[] = { "sent", "blobs", "inbox", "received", "rejected" };
    char path[PATH_MAX + 16];
    size_t i;

    pthread_mutex_lock(&g_lock);
    if (g_state != IOTHUBAGENT_SHUTDOWN || g_threadRunning) {
        pthread_mutex_unlock(&g_lock);
        LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "init: the agent is already initialized");
        return IOTHUBAGENT_ILLEGAL_STATE;
    }
    if (folder && *folder) snprintf(g_folder, sizeof g_folder, "%s", folder);
    else default_folder(g_folder, sizeof g_folder);
    g_pollMs = setting("IOTHUBAGENT_POLL_MS", 200);
    if (g_pollMs < 10) g_pollMs = 10;
    g_latencyMs = setting("IOTHUBAGENT_LATENCY_MS", 20);
    g_maxMessageBytes = setting("IOTHUBAGENT_MAX_MESSAGE_BYTES", 262144);
    for (i = 0; i < sizeof subs / sizeof subs[0]; i++) {
        sub_path(path, sizeof path, subs[i], NULL);
        if (make_dirs(path) != 0) {
            pthread_mutex_unlock(&g_lock);
            LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "init: cannot create %s: %s", path, strerror(errno));
            return IOTHUBAGENT_KO;
        }
    }
    pthread_once(&g_wakeOnce, make_wake);
    g_quit = 0;
    g_connected = 0;
    if (pthread_create(&g_thread, NULL, agent_thread, NULL) != 0) {
        pthread_mutex_unlock(&g_lock);
        return IOTHUBAGENT_NOT_ENOUGH_MEMORY;
    }
    g_threadRunning = 1;
    pthread_mutex_unlock(&g_lock);

    LOG(IOTHUBAGENT_LOGGER_LEVEL_INFO, "init: stand-in agent, folder %s", g_folder);
    change_state(IOTHUBAGENT_STOPPED);
    return IOTHUBAGENT_OK;
}

EXPORT int32_t iothubAgent_bootstrap_cert(BootstrapCertServiceCredentials *credentials, char **connectionString)
{
    if (credentials == NULL || connectionString == NULL) return IOTHUBAGENT_INVALID_ARG;
    LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "bootstrap: no bootstrap service can be reached from this stand-in");
    return IOTHUBAGENT_KO;
}

EXPORT int32_t iothubAgent_bootstrap_psk(BootstrapPSKServiceCredentials *credentials, char **connectionString)
{
    if (credentials == NULL || connectionString == NULL) return IOTHUBAGENT_INVALID_ARG;
    LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "bootstrap: no bootstrap service can be reached from this stand-in");
    return IOTHUBAGENT_KO;
}

EXPORT int32_t iothubAgent_start(const char *connectionString)
{
    Event *e;
    int complete, offline;

    if (connectionString == NULL || *connectionString == '\0') return IOTHUBAGENT_INVALID_ARG;
    complete = credentials_complete(connectionString);
    offline = is_offline();
    e = calloc(1, sizeof *e);
    if (e == NULL) return IOTHUBAGENT_NOT_ENOUGH_MEMORY;

    pthread_mutex_lock(&g_lock);
    if (g_state != IOTHUBAGENT_STOPPED) {
        int state = g_state;
        pthread_mutex_unlock(&g_lock);
        free(e);
        LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "start: the agent is %s", StateNames[state]);
        return IOTHUBAGENT_ILLEGAL_STATE;
    }
    g_credentialsOk = complete;
    g_connected = complete && !offline;
    e->kind = EV_CONNECTION;
    e->status = g_connected ? IOTHUBAGENT_CONNECTED : IOTHUBAGENT_DISCONNECTED;
    e->reason = !complete ? IOTHUBAGENT_CONNECTION_BAD_CREDENTIALS : offline ? IOTHUBAGENT_CONNECTION_NO_NETWORK : IOTHUBAGENT_CONNECTION_OK;
    pthread_mutex_unlock(&g_lock);

    change_state(IOTHUBAGENT_RUNNING);
    pthread_mutex_lock(&g_lock);
    enqueue(e);
    pthread_mutex_unlock(&g_lock);
    return IOTHUBAGENT_OK;
}

EXPORT int32_t iothubAgent_stop(void)
{
    Event *e = calloc(1, sizeof *e);
    if (e == NULL) return IOTHUBAGENT_NOT_ENOUGH_MEMORY;

    pthread_mutex_lock(&g_lock);
    if (g_state != IOTHUBAGENT_RUNNING) {
        pthread_mutex_unlock(&g_lock);
        free(e);
        return IOTHUBAGENT_ILLEGAL_STATE;
    }
    destroy_pending();
    g_connected = 0;
    e->kind = EV_CONNECTION;
    e->status = IOTHUBAGENT_DISCONNECTED;
    e->reason = IOTHUBAGENT_CONNECTION_OK;
    enqueue(e);
    pthread_mutex_unlock(&g_lock);

    change_state(IOTHUBAGENT_STOPPED);
    return IOTHUBAGENT_OK;
}

EXPORT int32_t iothubAgent_shutdown(void)
{
    int join;

    pthread_mutex_lock(&g_lock);
    if (g_state == IOTHUBAGENT_SHUTDOWN) {
        pthread_mutex_unlock(&g_lock);
        return IOTHUBAGENT_ILLEGAL_STATE;
    }
    destroy_pending();
    if (g_connected) {
        Event *e = calloc(1, sizeof *e);
        if (e) {
            e->kind = EV_CONNECTION;
            e->status = IOTHUBAGENT_DISCONNECTED;
            e->reason = IOTHUBAGENT_CONNECTION_OK;
            enqueue(e);
        }
    }
    g_connected = 0;
    g_quit = 1;
    pthread_cond_signal(&g_wake);
    join = g_threadRunning && !pthread_equal(g_thread, pthread_self());
    pthread_mutex_unlock(&g_lock);

    /* The thread delivers what is queued (destroyed) before it ends. */
    if (join) pthread_join(g_thread, NULL);
    else pthread_detach(g_thread);

    pthread_mutex_lock(&g_lock);
    g_threadRunning = 0;
    pthread_mutex_unlock(&g_lock);
    change_state(IOTHUBAGENT_SHUTDOWN);
    return IOTHUBAGENT_OK;
}

EXPORT int32_t iothubAgent_getState(void)
{
    int state;
    pthread_mutex_lock(&g_lock);
    state = g_state;
    pthread_mutex_unlock(&g_lock);
    return state;
}

EXPORT const char *iothubAgent_getStateName(int32_t state)
{
    return state >= IOTHUBAGENT_SHUTDOWN && state <= IOTHUBAGENT_RUNNING ? StateNames[state] : "IOTHUBAGENT_UNKNOWN_STATE";
}

EXPORT const char *iothubAgent_getVersion(void)
{
    return "iothubAgent stand-in 1.0.0";
}

EXPORT int32_t iothubAgent_setProxy(ProxyConfiguration *proxy)
{
    if (proxy == NULL || proxy->host_address == NULL || *proxy->host_address == '\0' || proxy->port <= 0 || proxy->port > 65535)
        return IOTHUBAGENT_INVALID_ARG;
    pthread_mutex_lock(&g_lock);
    free(g_proxyHost);
    g_proxyHost = strdup(proxy->host_address);
    g_proxyPort = proxy->port;
    pthread_mutex_unlock(&g_lock);
    LOG(IOTHUBAGENT_LOGGER_LEVEL_INFO, "proxy %s:%d kept (this stand-in connects to nothing)", proxy->host_address, proxy->port);
    return IOTHUBAGENT_OK;
}

EXPORT int32_t iothubAgent_setDeviceInfo(DeviceInfo *info)
{
    if (info == NULL) return IOTHUBAGENT_INVALID_ARG;
    LOG(IOTHUBAGENT_LOGGER_LEVEL_INFO, "device %s %s %s, firmware %s",
        info->manufacturer ? info->manufacturer : "", info->modelNumber ? info->modelNumber : "",
        info->serialNumber ? info->serialNumber : "", info->firmwareVersion ? info->firmwareVersion : "");
    return IOTHUBAGENT_OK;
}

static int32_t queue_send(AgentMessage *message, long fragment, int final)
{
    Event *e;
    AgentMessagePropertyNode *node;
    size_t propertiesLength = 0;

    if (message == NULL || message->id.Id == NULL || *message->id.Id == '\0' || (message->payload == NULL && message->size > 0))
        return IOTHUBAGENT_INVALID_ARG;
    if ((long)message->size > g_maxMessageBytes) {
        LOG(IOTHUBAGENT_LOGGER_LEVEL_ERROR, "message %s refused: %u bytes, the limit is %ld", message->id.Id, message->size, g_maxMessageBytes);
        return IOTHUBAGENT_INVALID_SIZE;
    }
    e = calloc(1, sizeof *e);
    if (e == NULL) return IOTHUBAGENT_NOT_ENOUGH_MEMORY;
    e->kind = EV_SEND;
    e->id = strdup(message->id.Id);
    e->size = message->size;
    e->payload = malloc(message->size ? message->size : 1);
    if (message->size) memcpy(e->payload, message->payload, message->size);
    e->fragment = fragment;
    e->final = final;
    for (node = message->properties; node; node = node->next)
        propertiesLength += strlen(node->property ? node->property : "") + strlen(node->value ? node->value : "") + 2;
    if (propertiesLength) {
        e->properties = calloc(1, propertiesLength + 1);
        for (node = message->properties; node; node = node->next)
            sprintf(e->properties + strlen(e->properties), "%s=%s\n", node->property ? node->property : "", node->value ? node->value : "");
    }

    return submit(e);
}

EXPORT int32_t iothubAgent_sendMessage(AgentMessage *message)
{
    return queue_send(message, -1, 0);
}

EXPORT int32_t iothubAgent_sendMessageFragment(AgentMessage *message, uint32_t fragmentNumber, bool isFinalMessage)
{
    return queue_send(message, (long)fragmentNumber, isFinalMessage ? 1 : 0);
}

EXPORT int32_t iothubAgent_uploadBlob(const char *remoteName, const unsigned char *blob, uint32_t blobSize)
{
    Event *e;
    if (remoteName == NULL || *remoteName == '\0' || (blob == NULL && blobSize > 0)) return IOTHUBAGENT_INVALID_ARG;
    e = calloc(1, sizeof *e);
    if (e == NULL) return IOTHUBAGENT_NOT_ENOUGH_MEMORY;
    e->kind = EV_UPLOAD;
    e->remote = strdup(remoteName);
    e->size = blobSize;
    e->payload = malloc(blobSize ? blobSize : 1);
    if (blobSize) memcpy(e->payload, blob, blobSize);

    return submit(e);
}

EXPORT int32_t iothubAgent_uploadMultipleBlocksToBlobAsync(const char *remoteName, GetDataCallback getData, void *context)
{
    Event *e;
    if (remoteName == NULL || *remoteName == '\0' || getData == NULL) return IOTHUBAGENT_INVALID_ARG;
    e = calloc(1, sizeof *e);
    if (e == NULL) return IOTHUBAGENT_NOT_ENOUGH_MEMORY;
    e->kind = EV_UPLOAD_BLOCKS;
    e->remote = strdup(remoteName);
    e->getData = getData;
    e->context = context;

    return submit(e);
}

#define SETTER(name, type, var) \
    EXPORT int32_t name(type cbk) \
    { \
        pthread_mutex_lock(&g_lock); \
        var = cbk; \
        pthread_mutex_unlock(&g_lock); \
        return IOTHUBAGENT_OK; \
    }

SETTER(iothubAgent_setOnStateChangedCbk, OnStateChangedCbk, g_stateCbk)
SETTER(iothubAgent_setConnectionStatusCbk, ExecuteConnectionStatus, g_connectionCbk)
SETTER(iothubAgent_setRebootCbk, AnyCbk, g_rebootCbk)
SETTER(iothubAgent_setGetConnectivityCbk, AnyCbk, g_connectivityCbk)
SETTER(iothubAgent_setReportedStateCbk, ReportedStateCbk, g_reportedStateCbk)
SETTER(iothubAgent_setSendConfirmationCbk, AgentSendConfirmationCbk, g_confirmCbk)
SETTER(iothubAgent_setMessageReceivedCbk, AgentMessageReceivedCbk, g_messageCbk)
SETTER(iothubAgent_setBlobUploadedCbk, FileUploadCbk, g_blobCbk)

EXPORT int32_t iothubAgent_setSetTimeCbk(AnyCbk cbk, const char *timeServiceURL)
{
    pthread_mutex_lock(&g_lock);
    g_setTimeCbk = cbk;
    free(g_timeServiceUrl);
    g_timeServiceUrl = dup_or_null(timeServiceURL);
    pthread_mutex_unlock(&g_lock);
    return IOTHUBAGENT_OK;
}

EXPORT int32_t iothubAgent_setFirmwareUpdateCbks(AnyCbk check, AnyCbk download, AnyCbk install)
{
    pthread_mutex_lock(&g_lock);
    g_fwCheckCbk = check;
    g_fwDownloadCbk = download;
    g_fwInstallCbk = install;
    pthread_mutex_unlock(&g_lock);
    return IOTHUBAGENT_OK;
}

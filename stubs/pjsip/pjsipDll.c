/*
 * Stand-in for the native pjsip wrapper pjsipDll.dll, a SIP stack with audio device, as imported by
 * DraveRo.WebDialerUtils.ZenbenexSIP (src/DraveRo/WebDialerUtils/ZenbenexSIP.cs), and for the vendor's
 * SIP server behind it, whose accounts and call log are the web-services stand-in's (stubs/WebServices),
 * reached on the registrar's host (the program's SIPServer setting) at port 8088, where stubs/start.sh
 * starts it.
 *
 * Built as libpjsipDll.so beside the test assembly, where Mono finds it for DllImport("pjsipDll.dll").
 * Strings arrive as ANSI char*, the C# bool as a 4-byte int, callbacks as plain function pointers.
 *
 * It keeps the stack's state (initialised, started, accounts, calls, sound devices) and reports
 * through the registered callbacks the way pjsua does: from its own worker thread, never on the
 * caller's stack, in the order the events happened.
 *   - dll_registerAccount: registration state 200 for an account of the web services with that user
 *     name and password (its balance can be asked), 403 otherwise.
 *   - dll_makeCall on a registered account: returns the call id, then reports 4 (connecting) and
 *     5 (connected).
 *   - dll_releaseCall: reports 6 (disconnected); a connected call that was placed is first recorded
 *     in the web services' call log (/callrecord: user, number called, duration), which charges it, as
 *     the SIP server would. dll_answerCall(id, 200) on an incoming call reports
 *     5, a final failure code or dll_ignoreCall reports 6.
 *   - dll_dialDtmf accepts the DTMF digits on a connected call.
 *   - stub_incoming_call (the stand-in's test hook, not in the real library) makes a call arrive
 *     on a registered account from the given SIP URI and raises the incoming-call callback.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <netdb.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define MAX_ACCOUNTS 8
#define MAX_CALLS 32
#define WEBSERVICES_PORT "8088"

/* pjsip invite session states, as ZenbenexSIP.CallStates names them */
#define STATE_INCOMING 2
#define STATE_EARLY 3
#define STATE_CONNECTING 4
#define STATE_CONFIRMED 5
#define STATE_DISCONNECTED 6

typedef int (*fptr_regstate)(int accountId, int accState);
typedef int (*fptr_callstate)(int callId, int callInfoState);
typedef int (*fptr_callincoming)(int callId, char *number);

typedef struct {
    int used;
    int registered;
    int isdefault;
    char *uri;
    char *reguri;
    char *username;
    char *password;
    char *host;         /* the registrar's host, where the web services are */
} account_t;

typedef struct {
    int used;
    unsigned seq;       /* tells this call from an earlier one on the same id */
    int account;
    int state;
    int outgoing;
    time_t connected;   /* when it was connected (monotonic seconds) */
    char *remote;
} call_t;

enum { EV_REG, EV_CALLSTATE, EV_INCOMING, EV_RECORD };

typedef struct event {
    int kind;
    int id;
    int value;
    unsigned seq;       /* call events: the call they belong to */
    char *text;
    char *host;         /* EV_RECORD: where the web services are; text is the form to post */
    struct event *next;
} event_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int worker_running;
static event_t *head, *tail;

static fptr_regstate reg_cb;
static fptr_callstate call_cb;
static fptr_callincoming incoming_cb;

static int initialized, started;
static char *user_agent;
static int local_port;
static account_t accounts[MAX_ACCOUNTS];
static call_t calls[MAX_CALLS];
static unsigned call_seq;
static char playback_device[32], recording_device[32];

static char *dup_str(const char *s)
{
    return strdup(s ? s : "");
}

static time_t now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec;
}

/* s escaped for a URL's query or a form, in a new string. */
static char *url_escaped(const char *s)
{
    s = s ? s : "";
    char *escaped = malloc(3 * strlen(s) + 1), *out = escaped;
    *out = '\0';
    for (; *s; s++)
        out += sprintf(out, isalnum((unsigned char)*s) ? "%c" : "%%%02X", (unsigned char)*s);
    return escaped;
}

/* The form naming an account of the web services, in a new string. */
static char *credentials(const char *username, const char *password)
{
    char *user = url_escaped(username), *pass = url_escaped(password), *form = NULL;
    if (asprintf(&form, "username=%s&password=%s", user, pass) < 0)
        form = NULL;
    free(user);
    free(pass);
    return form;
}

/* Posts a form to the web services on host (HTTP/1.0) and gives the answer's status code, or 0 when
   they can't be reached. */
static int http_post(const char *host, const char *path, const char *form)
{
    struct addrinfo hints = { 0 }, *addr;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, WEBSERVICES_PORT, &hints, &addr) != 0)
        return 0;
    int fd = socket(addr->ai_family, addr->ai_socktype, addr->ai_protocol);
    int status = 0;
    if (fd >= 0 && connect(fd, addr->ai_addr, addr->ai_addrlen) == 0) {
        char *request;
        int length = asprintf(&request, "POST %s HTTP/1.0\r\nHost: %s\r\nContent-Type: application/x-www-form-urlencoded\r\n"
                              "Content-Length: %zu\r\n\r\n%s", path, host, strlen(form), form);
        char answer[256] = "";
        if (length > 0 && send(fd, request, length, MSG_NOSIGNAL) == length) {
            /* the status line, then the rest until the server closes */
            ssize_t n = recv(fd, answer, sizeof answer - 1, 0);
            answer[n > 0 ? n : 0] = '\0';
            char rest[256];
            while (n > 0)
                n = recv(fd, rest, sizeof rest, 0);
            sscanf(answer, "HTTP/%*s %d", &status);
        }
        if (length > 0)
            free(request);
    }
    if (fd >= 0)
        close(fd);
    freeaddrinfo(addr);
    return status;
}

/* The host of a SIP URI: "sip:127.0.0.1:5060" -> "127.0.0.1". */
static char *uri_host(const char *uri)
{
    const char *s = uri ? uri : "";
    if (strncmp(s, "sip:", 4) == 0)
        s += 4;
    if (strchr(s, '@'))
        s = strchr(s, '@') + 1;
    return strndup(s, strcspn(s, ":;>"));
}

/* Delivers the queued events one by one, with the lock released while managed code runs, and ends
   when none is left (Mono waits at exit for a thread it attached to call back into managed code). */
static void *worker(void *arg)
{
    (void)arg;
    pthread_mutex_lock(&lock);
    while (head) {
        event_t *ev = head;
        head = ev->next;
        if (head == NULL)
            tail = NULL;

        int deliver = 1;
        if ((ev->kind == EV_CALLSTATE || ev->kind == EV_INCOMING) && ev->value != STATE_DISCONNECTED) {
            /* a call released before this report came up is past it; its disconnection, queued
               when it was freed, is still reported */
            call_t *c = &calls[ev->id];
            deliver = c->used && c->seq == ev->seq;
        }
        fptr_regstate rcb = reg_cb;
        fptr_callstate ccb = call_cb;
        fptr_callincoming icb = incoming_cb;
        pthread_mutex_unlock(&lock);

        if (ev->kind == EV_RECORD)
            http_post(ev->host, "/callrecord", ev->text);
        else if (deliver) {
            if (ev->kind == EV_REG && rcb)
                rcb(ev->id, ev->value);
            else if (ev->kind == EV_CALLSTATE && ccb)
                ccb(ev->id, ev->value);
            else if (ev->kind == EV_INCOMING && icb)
                icb(ev->id, ev->text);
        }
        free(ev->text);
        free(ev->host);
        free(ev);
        pthread_mutex_lock(&lock);
    }
    worker_running = 0;
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* Called with the lock held. */
static event_t *post(int kind, int id, int value, unsigned seq, const char *text)
{
    event_t *ev = calloc(1, sizeof *ev);
    ev->kind = kind;
    ev->id = id;
    ev->value = value;
    ev->seq = seq;
    ev->text = text ? strdup(text) : NULL;
    if (tail)
        tail->next = ev;
    else
        head = ev;
    tail = ev;
    if (!worker_running) {
        pthread_t t;
        pthread_attr_t attr;
        pthread_attr_init(&attr);
        pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
        if (pthread_create(&t, &attr, worker, NULL) == 0)
            worker_running = 1;
        pthread_attr_destroy(&attr);
    }
    return ev;
}

/* Called with the lock held: moves a call to a state and queues the report. */
static void set_call_state(int id, int state)
{
    call_t *c = &calls[id];
    c->state = state;
    post(EV_CALLSTATE, id, state, c->seq, NULL);
    if (state == STATE_DISCONNECTED) {
        free(c->remote);
        memset(c, 0, sizeof *c);
    }
}

/* Called with the lock held. */
static int new_call(int account, const char *remote, int state)
{
    for (int id = 0; id < MAX_CALLS; id++) {
        if (!calls[id].used) {
            calls[id].used = 1;
            calls[id].seq = ++call_seq;
            calls[id].account = account;
            calls[id].state = state;
            calls[id].remote = dup_str(remote);
            return id;
        }
    }
    return -1;
}

static int registered_account(int accountId)
{
    return started && accountId >= 0 && accountId < MAX_ACCOUNTS
        && accounts[accountId].used && accounts[accountId].registered;
}

static int live_call(int callId)
{
    return started && callId >= 0 && callId < MAX_CALLS && calls[callId].used;
}

/* ---- callbacks ---- */

EXPORT int onRegStateCallback(fptr_regstate cb)
{
    pthread_mutex_lock(&lock);
    reg_cb = cb;
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int onCallStateCallback(fptr_callstate cb)
{
    pthread_mutex_lock(&lock);
    call_cb = cb;
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int onCallIncoming(fptr_callincoming cb)
{
    pthread_mutex_lock(&lock);
    incoming_cb = cb;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* ---- stack ---- */

EXPORT int dll_initWithLog(const char *userAgent, const char *logFilePath, int sipServerPort)
{
    (void)logFilePath;
    pthread_mutex_lock(&lock);
    int status = -1;
    if (!initialized && sipServerPort >= 0 && sipServerPort <= 65535) {
        initialized = 1;
        user_agent = dup_str(userAgent);
        local_port = sipServerPort;
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int dll_init(void)
{
    return dll_initWithLog("pjsip", NULL, 5060);
}

EXPORT int dll_main(void)
{
    pthread_mutex_lock(&lock);
    int status = -1;
    if (initialized && !started) {
        started = 1;
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* Drops the accounts, the calls and any report not yet delivered; the callbacks stay registered. */
EXPORT int dll_shutdown(void)
{
    pthread_mutex_lock(&lock);
    while (head) {
        event_t *ev = head;
        head = ev->next;
        free(ev->text);
        free(ev->host);
        free(ev);
    }
    tail = NULL;
    for (int i = 0; i < MAX_ACCOUNTS; i++) {
        free(accounts[i].uri);
        free(accounts[i].reguri);
        free(accounts[i].username);
        free(accounts[i].password);
        free(accounts[i].host);
    }
    memset(accounts, 0, sizeof accounts);
    for (int i = 0; i < MAX_CALLS; i++)
        free(calls[i].remote);
    memset(calls, 0, sizeof calls);
    free(user_agent);
    user_agent = NULL;
    initialized = started = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int dll_registerAccount(const char *uri, const char *reguri, const char *name,
                               const char *username, const char *password, const char *proxy,
                               int isdefault)
{
    (void)name;
    (void)proxy;
    /* the SIP server's check of the account, asked of the web services before the lock is taken */
    char *host = uri_host(reguri), *account = credentials(username, password);
    int accepted = account && http_post(host, "/checkbalance", account) == 200;
    free(account);
    pthread_mutex_lock(&lock);
    int id = -1;
    if (started) {
        for (int i = 0; i < MAX_ACCOUNTS; i++) {
            if (!accounts[i].used) {
                id = i;
                break;
            }
        }
    }
    if (id >= 0) {
        account_t *a = &accounts[id];
        a->used = 1;
        a->uri = dup_str(uri);
        a->reguri = dup_str(reguri);
        a->username = dup_str(username);
        a->password = dup_str(password);
        a->host = host;
        host = NULL;
        a->isdefault = isdefault != 0;
        a->registered = accepted;
        post(EV_REG, id, a->registered ? 200 : 403, 0, NULL);
    }
    pthread_mutex_unlock(&lock);
    free(host);
    return id;
}

/* ---- calls ---- */

/* Returns the new call's id, or -1 when the account is not registered. */
EXPORT int dll_makeCall(int accountId, const char *uri)
{
    pthread_mutex_lock(&lock);
    int id = -1;
    if (registered_account(accountId) && uri && strncmp(uri, "sip:", 4) == 0)
        id = new_call(accountId, uri, STATE_CONNECTING);
    if (id >= 0) {
        post(EV_CALLSTATE, id, STATE_CONNECTING, calls[id].seq, NULL);
        /* the far end answers */
        calls[id].outgoing = 1;
        calls[id].connected = now();
        calls[id].state = STATE_CONFIRMED;
        post(EV_CALLSTATE, id, STATE_CONFIRMED, calls[id].seq, NULL);
    }
    pthread_mutex_unlock(&lock);
    return id;
}

EXPORT int dll_releaseCall(int callId)
{
    pthread_mutex_lock(&lock);
    int status = -1;
    if (live_call(callId)) {
        call_t *c = &calls[callId];
        if (c->outgoing && c->state == STATE_CONFIRMED) {
            /* the SIP server's call log: the number called is the user part of the remote URI */
            account_t *a = &accounts[c->account];
            char *number = strndup(c->remote + 4, strcspn(c->remote + 4, "@"));
            char *account = credentials(a->username, a->password), *called = url_escaped(number);
            long seconds = (long)(now() - c->connected);
            char *form;
            if (account && asprintf(&form, "%s&number=%s&duration=%02ld:%02ld:%02ld", account, called,
                                    seconds / 3600, seconds / 60 % 60, seconds % 60) > 0) {
                post(EV_RECORD, callId, 0, 0, form)->host = dup_str(a->host);
                free(form);
            }
            free(number);
            free(account);
            free(called);
        }
        set_call_state(callId, STATE_DISCONNECTED);
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* Answers an incoming call: 1xx rings (early), 2xx connects, any other code declines it. */
EXPORT int dll_answerCall(int callId, int code)
{
    pthread_mutex_lock(&lock);
    int status = -1;
    if (live_call(callId) && (calls[callId].state == STATE_INCOMING || calls[callId].state == STATE_EARLY)
        && code >= 100 && code < 700) {
        if (code < 200)
            set_call_state(callId, STATE_EARLY);
        else if (code < 300)
            set_call_state(callId, STATE_CONFIRMED);
        else
            set_call_state(callId, STATE_DISCONNECTED);
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* Declines an incoming call that has not been answered. */
EXPORT int dll_ignoreCall(int callId)
{
    pthread_mutex_lock(&lock);
    int status = -1;
    if (live_call(callId) && (calls[callId].state == STATE_INCOMING || calls[callId].state == STATE_EARLY)) {
        set_call_state(callId, STATE_DISCONNECTED);
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int dll_dialDtmf(int callId, const char *digits, int mode)
{
    (void)mode;
    pthread_mutex_lock(&lock);
    int status = -1;
    if (live_call(callId) && calls[callId].state == STATE_CONFIRMED && digits && *digits
        && strspn(digits, "0123456789*#ABCDabcd") == strlen(digits))
        status = 0;
    pthread_mutex_unlock(&lock);
    return status;
}

/* ---- sound devices ---- */

/* Takes the devices by name; names are held in 32-character buffers, as the wrapper expects. */
EXPORT int dll_setSoundDevice(const char *playbackDeviceId, const char *recordingDeviceId)
{
    pthread_mutex_lock(&lock);
    strncpy(playback_device, playbackDeviceId ? playbackDeviceId : "", sizeof playback_device - 1);
    playback_device[sizeof playback_device - 1] = '\0';
    strncpy(recording_device, recordingDeviceId ? recordingDeviceId : "", sizeof recording_device - 1);
    recording_device[sizeof recording_device - 1] = '\0';
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int dll_reinitializeSoundDevices(void)
{
    pthread_mutex_lock(&lock);
    int status = started ? 0 : -1;
    pthread_mutex_unlock(&lock);
    return status;
}

/* ---- test hook ---- */

/* The stand-in's test hook (not in the real library): a call from the SIP URI `from` arrives on a
   registered account. Returns its call id and raises the incoming-call callback, or -1. */
EXPORT int stub_incoming_call(int accountId, const char *from)
{
    pthread_mutex_lock(&lock);
    int id = -1;
    if (registered_account(accountId) && from && *from)
        id = new_call(accountId, from, STATE_INCOMING);
    if (id >= 0)
        post(EV_INCOMING, id, STATE_INCOMING, calls[id].seq, from);
    pthread_mutex_unlock(&lock);
    return id;
}

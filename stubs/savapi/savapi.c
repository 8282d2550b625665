/*
 * savapi.c - a stand-in for the native engine library savapi.dll, used on Linux for builds and
 * tests. It is not the real engine: it does plain signature matching (a file that holds the text
 * of a signature is infected with that signature's name) and keeps the rest of the API's state
 * (options, callbacks, Protection Cloud, on-access) just far enough for the .NET wrapper to run.
 *
 * Its ABI follows the wrapper's P/Invoke declarations (NativeMethods.cs, NativeStructs.cs,
 * FileOperations.cs). Built with gcc into an ELF shared object named savapi.dll (see ../Makefile).
 *
 * Signature data: <engine_dir>/aeset.dat and <vdf_dir>/aevdf.dat hold `VERSION=a.b.c.d` and
 * `FNAME=file` lines; every listed file holds signature lines `name=text`.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define STANDIN_VERSION    { 1, 0, 0, 0 }   /* SAVAPI_get_version and SAVAPI_OPTION_SAVAPI */
#define MIN_ENGINE_VERSION { 8, 0, 0, 0 }   /* SAVAPI_engine_versions_get: min_engine */

/* ---- ABI: status codes, enums and structs (see Status.cs, Enums.cs, NativeStructs.cs) ---- */

typedef enum {
    SUCCESS = 0, BUSY = 1, BUFFER_TOO_SMALL = 2, INVALID_PARAMETER = 3, NOT_INITIALIZED = 4,
    ALREADY_INITIALIZED = 5, ENGINE_NOT_FOUND = 6, VDF_NOT_FOUND = 7, UNKNOWN_OPTION = 8,
    INVALID_VALUE = 9, READ_ONLY_OPTION = 10, NOT_AVAILABLE = 11, FILE_OPEN_FAILED = 12,
    WRITE_FAILED = 13, INVALID_STATE = 14
} Status;

enum { LOG_DEBUG = 0, LOG_INFO = 1, LOG_WARNING = 2, LOG_ERROR = 3 };
enum { CB_FILE_STATUS = 0, CB_ERROR_REPORT = 1, CB_APC_SCAN = 2, CB_COUNT = 3 };
enum { ERR_LEVEL_ERROR = 0, ERR_LEVEL_WARNING = 1, ERR_LEVEL_INFO = 2 };
enum { WARN_SCAN_TIMEOUT = 1 };               /* ScanWarnings */
enum { INFO_EMPTY_FILE = 1 };                 /* ScanInfo */
enum { APC_CONTINUE = 0, APC_STOP = 1, APC_REPORT = 2 };
enum { ANSWER_CLEAN = 0, ANSWER_INFECTED = 1 };

/* Options.cs: Options */
enum {
    OPT_ARCHIVE_SCAN = 0, OPT_ARCHIVE_MAX_SIZE, OPT_ARCHIVE_MAX_REC, OPT_ARCHIVE_MAX_RATIO,
    OPT_ARCHIVE_MAX_COUNT, OPT_REPORT_ENCRYPTED_MIME, OPT_MAILBOX_SCAN, OPT_HEUR_MACRO,
    OPT_HEUR_LEVEL, OPT_SCAN_TEMP, OPT_SCAN_TIMEOUT, OPT_REPAIR, OPT_SCAN_MODE, OPT_MIME_SCAN,
    OPT_PGP_SCAN, OPT_SCAN_PROGRESS, OPT_APC_CONNECTION_TIMEOUT, OPT_FPC, OPT_FPC_TIMEOUT,
    OPT_APC_FILE_EXTENSIONS_POLICY,
    OPT_SAVAPI = 20, OPT_AVE_VERSION, OPT_VDF_VERSION, OPT_PID, OPT_EXPIRE, OPT_VDF_DATE,
    OPT_VDFSIGCOUNT, OPT_SELECTABLE_DETECT, OPT_MALWARE_NAMES_FILE,
    OPT_DETECT_ALLTYPES = 29,
    OPT_DETECT_ADSPY = 30, /* ... one per category, in the order of categories[] ... */
    OPT_DESCR_ADSPY = 43,  /* ... one per category ... */
    OPT_NOTIFY_REPAIR = 56, OPT_NOTIFY_OFFICE, OPT_NOTIFY_OFFICE_MACRO, OPT_NOTIFY_ALERTURL,
    OPT_APC_SCAN_TIMEOUT,
    OPT_COUNT
};
#define NCAT 13

/* Options.cs: GlobalOptions */
enum {
    G_OA_EXTENSIONS_LIST = 0, G_OA_EXCEPTED_FILES, G_OA_EXCEPTED_PROCESSES,
    G_OA_SCAN_AT_FILE_CHANGES, G_OA_SCAN_NETWORK_DRIVES, G_OA_CACHE_SCAN_NETWORK_DRIVES,
    G_OA_SCAN_TIMEOUT, G_FPC_BLACKOUT_TIMEOUT, G_FPC_BLACKOUT_RETRIES, G_COUNT
};

typedef struct {
    uint32_t program_type, api_major, api_minor;
    const char *engine_dir, *vdf_dir, *key_file;
} GlobalInitProperties;

typedef struct { uint32_t scm_pending_time, threads_number; } OnAccessInitData;

typedef struct {
    int scan_mode;
    const char *library_path, *certificate_path;
    uint32_t blackout_retries, blackout_timeout;
} ApcInitData;

typedef struct { uint32_t major, minor, build_major, build_minor; } SAVAPI_version;

typedef struct { int type; void *data; } CallbackData;
typedef struct { const char *file_name; int scan_answer; const char *malware_name; } FileStatusData;
typedef struct { int level; int code; } ErrorData;
typedef struct { const char *file_name; } FileDetails;
typedef struct { int scan_answer; const char *malware_name; } ApcReportData;

typedef struct {
    FileDetails file_details;
    int stage;
    const char *hash;
    int risk_rating_level;
    void *fops_handle;
    void *fops_context;
    uint32_t flags;
    void *savapi_instance;
    int (*set_report_info)(void *instance, ApcReportData *data);
} ApcScanData;

typedef void (*log_cb)(int level, const char *msg, void *user_data);
typedef int (*oa_cb)(void *instance);
typedef int (*scan_cb)(CallbackData *data);

/* ---- state ---- */

struct fops_context { int last_error; };

struct signature { char *name, *text; size_t len; };   /* name and text share one allocation */

struct engine {
    struct signature *sigs;
    size_t count;
    uint32_t ave[4], vdf[4];
    char vdf_date[9];                                    /* yyyyMMdd, UTC */
};

struct instance {
    struct instance *next;
    int on_access;
    char *opt[OPT_COUNT];                                /* stored values of the writable options */
    scan_cb cb[CB_COUNT];
    int report_answer;                                   /* last set_report_info of the current scan */
    char *report_name;
    struct fops_context fops;
};

static int initialized;
static struct engine eng;
static char *init_engine_dir, *init_vdf_dir;            /* given to SAVAPI_initialize; SAVAPI_reload_engine re-reads them */
static struct instance *instances;
static char *malnames_path;
static char *global_opt[G_COUNT];
static struct { int initialized; ApcInitData data; } apc;
static struct { int initialized, started; uint32_t threads; oa_cb init_cb, uninit_cb; } oa;
static log_cb log_callback;
static int log_min_level;
static int log_user_data;

/* One recursive lock around every entry point: callbacks may call back into the library. */
static pthread_mutex_t api_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static void api_unlock(int *unused) { (void)unused; pthread_mutex_unlock(&api_lock); }
#define LOCKED int lock_guard_ __attribute__((cleanup(api_unlock), unused)) = pthread_mutex_lock(&api_lock)

static const char *const categories[NCAT][2] = {
    { "ADSPY", "Advertising and spyware" },
    { "APPL", "Application of dubious origin" },
    { "BDC", "Backdoor control software" },
    { "DIAL", "Dialer" },
    { "GAME", "Game" },
    { "HIDDENEXT", "File with hidden extension" },
    { "JOKE", "Joke program" },
    { "PCK", "Unusual runtime compression" },
    { "PHISH", "Phishing" },
    { "SPR", "Security or privacy risk" },
    { "ADWARE", "Adware" },
    { "PFS", "Potentially fraudulent software" },
    { "PUA", "Potentially unwanted application" },
};

/* ---- helpers ---- */

static void log_msg(int level, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
static void log_msg(int level, const char *fmt, ...)
{
    char buf[2048];
    va_list ap;
    if (!log_callback || level < log_min_level) return;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    log_callback(level, buf, (void *)(intptr_t)log_user_data);
}

static char *join(const char *dir, const char *name)
{
    char *p;
    return asprintf(&p, "%s/%s", dir, name) < 0 ? NULL : p;
}

static char *dup_or_null(const char *s) { return s ? strdup(s) : NULL; }

static void replace(char **slot, const char *value)
{
    char *copy = dup_or_null(value);
    free(*slot);
    *slot = copy;
}

static void format_version(char *buf, size_t size, const uint32_t v[4])
{
    snprintf(buf, size, "%u.%u.%u.%u", v[0], v[1], v[2], v[3]);
}

static struct instance *find_instance(void *handle)
{
    for (struct instance *in = instances; in; in = in->next)
        if (in == handle) return in;
    return NULL;
}

/* ---- signature loading ---- */

static void free_engine(struct engine *e)
{
    for (size_t i = 0; i < e->count; i++)
        free(e->sigs[i].name);
    free(e->sigs);
    memset(e, 0, sizeof *e);
}

/* Parts separated by '.' or ','; missing parts stay 0. */
static void parse_version(const char *s, uint32_t v[4])
{
    for (int i = 0; i < 4; i++) {
        uint32_t n = 0;
        while (isdigit((unsigned char)*s))
            n = n * 10 + (uint32_t)(*s++ - '0');
        v[i] = n;
        if (*s != '.' && *s != ',') break;
        s++;
    }
}

/* Adds every `name=text` line of dir/file to e. */
static Status load_signatures(const char *dir, const char *file, struct engine *e)
{
    char *path = join(dir, file), *line = NULL;
    size_t cap = 0, size = 0;
    FILE *f = fopen(path, "rb");
    free(path);
    if (!f) return VDF_NOT_FOUND;
    while (getline(&line, &cap, f) != -1) {
        size_t n = strcspn(line, "\r\n");
        char *eq = strchr(line, '=');
        line[n] = '\0';
        if (!eq || eq == line || eq >= line + n - 1) continue;
        if (e->count == size) {
            size = size ? size * 2 : 16;
            e->sigs = realloc(e->sigs, size * sizeof *e->sigs);
        }
        *eq = '\0';
        e->sigs[e->count].name = line;
        e->sigs[e->count].text = eq + 1;
        e->sigs[e->count].len = strlen(eq + 1);
        e->count++;
        line = NULL;   /* now owned by the signature */
        cap = 0;
    }
    free(line);
    fclose(f);
    return SUCCESS;
}

/* Reads the first VERSION= of dir/dat into ver and loads the files of its FNAME= lines from dir. */
static Status read_dat(const char *dir, const char *dat, int optional, struct engine *e, uint32_t ver[4])
{
    static const char name_chars[] =
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_.,";
    char *path = join(dir, dat), *line = NULL, *p;
    size_t cap = 0;
    int have_version = 0;
    Status st = SUCCESS;
    FILE *f = fopen(path, "r");
    free(path);
    if (!f) return optional ? SUCCESS : VDF_NOT_FOUND;
    while (st == SUCCESS && getline(&line, &cap, f) != -1) {
        if (!have_version && (p = strstr(line, "VERSION=")) && strspn(p + 8, "0123456789.,") > 0) {
            parse_version(p + 8, ver);
            have_version = 1;
        }
        if ((p = strstr(line, "FNAME="))) {
            size_t n = strspn(p + 6, name_chars);
            if (n > 0) {
                char *name = strndup(p + 6, n);
                st = load_signatures(dir, name, e);
                free(name);
            }
        }
    }
    free(line);
    fclose(f);
    return st;
}

/* Loads a complete signature set into e (left empty on failure). */
static Status load_engine(const char *engine_dir, const char *vdf_dir, struct engine *e)
{
    struct stat st;
    struct tm tm;
    char *dat;
    int found;
    Status s;

    memset(e, 0, sizeof *e);
    if (!engine_dir || !vdf_dir) return INVALID_PARAMETER;
    if (stat(engine_dir, &st) != 0 || !S_ISDIR(st.st_mode)) return ENGINE_NOT_FOUND;
    dat = join(vdf_dir, "aevdf.dat");
    found = stat(dat, &st) == 0 && S_ISREG(st.st_mode);
    free(dat);
    if (!found) return VDF_NOT_FOUND;
    strftime(e->vdf_date, sizeof e->vdf_date, "%Y%m%d", gmtime_r(&st.st_mtime, &tm));

    s = read_dat(engine_dir, "aeset.dat", 1, e, e->ave);
    if (s == SUCCESS)
        s = read_dat(vdf_dir, "aevdf.dat", 0, e, e->vdf);
    if (s != SUCCESS)
        free_engine(e);
    return s;
}

/* Loads the folders and swaps the new set in only when it loaded completely. */
static Status switch_engine(const char *engine_dir, const char *vdf_dir, const char *what)
{
    struct engine e;
    char ave[64], vdf[64];
    Status s = load_engine(engine_dir, vdf_dir, &e);
    if (s != SUCCESS) {
        log_msg(LOG_ERROR, "%s failed with status %d (engine folder %s, VDF folder %s)", what, s,
                engine_dir ? engine_dir : "(null)", vdf_dir ? vdf_dir : "(null)");
        return s;
    }
    free_engine(&eng);
    eng = e;
    format_version(ave, sizeof ave, eng.ave);
    format_version(vdf, sizeof vdf, eng.vdf);
    log_msg(LOG_INFO, "%s: engine %s, VDF %s, %zu signatures (engine folder %s, VDF folder %s)",
            what, ave, vdf, eng.count, engine_dir, vdf_dir);
    return SUCCESS;
}

/* ---- file operations (FOPS) over stdio/POSIX: 0 on success, -1 with errno kept in the context ---- */

static int result(int ok, struct fops_context *c)
{
    if (!ok && c)
        c->last_error = errno;
    return ok ? 0 : -1;
}

static int fops_open(void **h, const char *name, int mode, void *file_ctx, struct fops_context *c)
{
    static const char *const modes[] = { "rb", "wb", "r+b" };   /* read, write, read+write */
    if (mode < 0 || mode > 2) {
        errno = EINVAL;
        return result(0, c);
    }
    return result((*h = fopen(name, modes[mode])) != NULL, c);
}

static int fops_close(void **h, struct fops_context *c)
{
    int ok = *h && fclose(*h) == 0;
    if (!*h)
        errno = EBADF;
    *h = NULL;
    return result(ok, c);
}

static int fops_read(void *h, void *buf, uint64_t count, uint64_t *nread, struct fops_context *c)
{
    *nread = fread(buf, 1, count, h);   /* 0 bytes at the end of the file is no error */
    return result(!ferror((FILE *)h), c);
}

static int fops_write(void *h, const void *buf, uint64_t count, uint64_t *nwritten, struct fops_context *c)
{
    return result((*nwritten = fwrite(buf, 1, count, h)) == count, c);
}

static int fops_tell(void *h, int64_t *pos, struct fops_context *c) { return result((*pos = ftello(h)) >= 0, c); }
static int fops_seek(void *h, int64_t off, int whence, struct fops_context *c) { return result(fseeko(h, off, whence) == 0, c); }

static int fops_get_attr(const char *name, int *attr, void *file_ctx, struct fops_context *c)
{
    struct stat st;
    int ok = stat(name, &st) == 0;
    *attr = ok ? (int)st.st_mode : 0;
    return result(ok, c);
}

static int fops_set_attr(const char *name, int attr, void *file_ctx, struct fops_context *c)
{
    return result(chmod(name, (mode_t)attr) == 0, c);
}

static int fops_get_size(void *h, int64_t *size, struct fops_context *c)
{
    struct stat st;
    int ok = fstat(fileno(h), &st) == 0;
    *size = ok ? st.st_size : 0;
    return result(ok, c);
}

static int fops_unlink(const char *name, void *file_ctx, struct fops_context *c) { return result(unlink(name) == 0, c); }
static int fops_rename(const char *from, const char *to, void *file_ctx, struct fops_context *c) { return result(rename(from, to) == 0, c); }
static int fops_access(const char *name, int mode, void *file_ctx, struct fops_context *c) { return result(access(name, mode) == 0, c); }
static void *fops_malloc(uint64_t size, struct fops_context *c) { return malloc(size); }
static void fops_free(void *p, struct fops_context *c) { free(p); }
static int fops_puts(void *h, const char *str, struct fops_context *c) { return result(fputs(str, h) >= 0, c); }
static int fops_flush(void *h, struct fops_context *c) { return result(fflush(h) == 0, c); }
static int fops_get_last_error(struct fops_context *c) { return c ? c->last_error : 0; }

/* gets/getc/putc/ungetc give what stdio gives (the string or NULL, the character or EOF). */
static char *fops_gets(void *h, char *str, int num, struct fops_context *c)
{
    char *r = fgets(str, num, h);
    if (!r && ferror((FILE *)h))
        result(0, c);
    return r;
}

static int fops_getc(void *h, struct fops_context *c)
{
    int r = fgetc(h);
    if (r == EOF && ferror((FILE *)h))
        result(0, c);
    return r;
}

static int fops_putc(void *h, int ch, struct fops_context *c)
{
    int r = fputc(ch, h);
    if (r == EOF)
        result(0, c);
    return r;
}

static int fops_ungetc(void *h, int ch, struct fops_context *c) { return ungetc(ch, h); }

/* In the order of FileOperationsData (FileOperations.cs); each slot has its delegate's signature. */
typedef void (*fops_fn)(void);
static const fops_fn fops_table[21] = {
    (fops_fn)fops_open, (fops_fn)fops_close, (fops_fn)fops_read, (fops_fn)fops_write,
    (fops_fn)fops_tell, (fops_fn)fops_seek, (fops_fn)fops_get_attr, (fops_fn)fops_set_attr,
    (fops_fn)fops_get_size, (fops_fn)fops_unlink, (fops_fn)fops_rename, (fops_fn)fops_access,
    (fops_fn)fops_malloc, (fops_fn)fops_free, (fops_fn)fops_gets, (fops_fn)fops_puts,
    (fops_fn)fops_getc, (fops_fn)fops_putc, (fops_fn)fops_ungetc, (fops_fn)fops_flush,
    (fops_fn)fops_get_last_error,
};

/* ---- options ---- */

enum kind { K_UNKNOWN, K_BOOL, K_NUM, K_STR, K_READ_ONLY };

static enum kind option_kind(int id)
{
    switch (id) {
    case OPT_ARCHIVE_MAX_SIZE: case OPT_ARCHIVE_MAX_REC: case OPT_ARCHIVE_MAX_RATIO:
    case OPT_ARCHIVE_MAX_COUNT: case OPT_HEUR_LEVEL: case OPT_SCAN_TIMEOUT:
    case OPT_APC_CONNECTION_TIMEOUT: case OPT_FPC_TIMEOUT: case OPT_APC_SCAN_TIMEOUT:
        return K_NUM;
    case OPT_SCAN_TEMP: case OPT_SCAN_MODE: case OPT_APC_FILE_EXTENSIONS_POLICY:
        return K_STR;
    }
    if (id < 0 || id >= OPT_COUNT) return K_UNKNOWN;
    if ((id >= OPT_SAVAPI && id <= OPT_MALWARE_NAMES_FILE) ||
        (id >= OPT_DESCR_ADSPY && id < OPT_DESCR_ADSPY + NCAT))
        return K_READ_ONLY;
    return K_BOOL;   /* the plain switches, DETECT_* and NOTIFY_* */
}

static enum kind global_kind(int id)
{
    switch (id) {
    case G_OA_EXTENSIONS_LIST: case G_OA_EXCEPTED_FILES: case G_OA_EXCEPTED_PROCESSES:
        return K_STR;
    case G_OA_SCAN_AT_FILE_CHANGES: case G_OA_SCAN_NETWORK_DRIVES: case G_OA_CACHE_SCAN_NETWORK_DRIVES:
        return K_BOOL;
    case G_OA_SCAN_TIMEOUT: case G_FPC_BLACKOUT_TIMEOUT: case G_FPC_BLACKOUT_RETRIES:
        return K_NUM;
    }
    return K_UNKNOWN;
}

/* Booleans take "0" or "1"; numbers 1-10 decimal digits that fit an uint32; strings anything. */
static int valid_value(enum kind kind, const char *v)
{
    size_t n = strlen(v);
    if (kind == K_BOOL) return !strcmp(v, "0") || !strcmp(v, "1");
    if (kind == K_NUM)
        return n >= 1 && n <= 10 && strspn(v, "0123456789") == n && strtoull(v, NULL, 10) <= UINT32_MAX;
    return 1;
}

static const char *default_value(int id)
{
    const char *tmp;
    switch (id) {
    case OPT_ARCHIVE_SCAN: case OPT_HEUR_MACRO: case OPT_MIME_SCAN: return "1";
    case OPT_ARCHIVE_MAX_REC: return "20";
    case OPT_ARCHIVE_MAX_RATIO: return "150";
    case OPT_HEUR_LEVEL: return "2";
    case OPT_SCAN_MODE: return "ALL";
    case OPT_APC_CONNECTION_TIMEOUT: return "10000";
    case OPT_APC_FILE_EXTENSIONS_POLICY: return "";
    case OPT_SCAN_TEMP:
        tmp = getenv("TMPDIR");
        return tmp && *tmp ? tmp : "/tmp";
    }
    return "0";
}

/* ---- instances ---- */

static struct instance *new_instance(int on_access)
{
    struct instance *in = calloc(1, sizeof *in);
    for (int id = 0; id < OPT_COUNT; id++)
        if (id != OPT_DETECT_ALLTYPES && option_kind(id) != K_READ_ONLY)
            in->opt[id] = strdup(default_value(id));
    in->on_access = on_access;
    in->next = instances;
    instances = in;
    return in;
}

static void free_instance(struct instance *in)
{
    struct instance **p = &instances;
    while (*p && *p != in)
        p = &(*p)->next;
    if (*p)
        *p = in->next;
    for (int id = 0; id < OPT_COUNT; id++)
        free(in->opt[id]);
    free(in->report_name);
    free(in);
}

static int count_on_access(void)
{
    int n = 0;
    for (struct instance *in = instances; in; in = in->next)
        n += in->on_access;
    return n;
}

/* ---- scan ---- */

static void report_error(struct instance *in, int level, int code)
{
    ErrorData e = { level, code };
    CallbackData cd = { CB_ERROR_REPORT, &e };
    if (in->cb[CB_ERROR_REPORT])
        in->cb[CB_ERROR_REPORT](&cd);
}

static uint64_t fnv1a64(const unsigned char *p, size_t n)
{
    uint64_t h = 0xcbf29ce484222325ULL;
    while (n--)
        h = (h ^ *p++) * 0x100000001b3ULL;
    return h;
}

static long elapsed_ms(const struct timespec *t0)
{
    struct timespec t1;
    clock_gettime(CLOCK_MONOTONIC, &t1);
    return (t1.tv_sec - t0->tv_sec) * 1000L + (t1.tv_nsec - t0->tv_nsec) / 1000000L;
}

/* The ApcScanData.set_report_info function handed to the APC callback. */
static int set_report_info(void *instance, ApcReportData *data)
{
    LOCKED;
    struct instance *in = find_instance(instance);
    if (!in || !data) return INVALID_PARAMETER;
    in->report_answer = data->scan_answer;
    replace(&in->report_name, data->malware_name);   /* the caller frees its string afterwards */
    return SUCCESS;
}

/* Runs the Protection Cloud stages; returns 1 when the APC handler answered Report. */
static int apc_scan(struct instance *in, const char *file, FILE *f, const char *content, size_t size,
                    int local_answer)
{
    char hash[17];
    snprintf(hash, sizeof hash, "%016llx", (unsigned long long)fnv1a64((const unsigned char *)content, size));
    for (int stage = 0; stage < 3; stage++) {
        ApcScanData d = {
            .file_details = { file }, .stage = stage, .hash = hash,
            .risk_rating_level = local_answer == ANSWER_INFECTED ? 100 : 0,
            .fops_handle = f, .fops_context = &in->fops,
            .savapi_instance = in, .set_report_info = set_report_info,
        };
        CallbackData cd = { CB_APC_SCAN, &d };
        fseek(f, 0, SEEK_SET);
        int answer = in->cb[CB_APC_SCAN](&cd);
        if (answer == APC_STOP) return 0;
        if (answer == APC_REPORT) return 1;
    }
    return 0;
}

static void apc_reset(void)
{
    free((char *)apc.data.library_path);
    free((char *)apc.data.certificate_path);
    memset(&apc, 0, sizeof apc);
}

/* ---- exported API ---- */

Status SAVAPI_initialize(GlobalInitProperties *props)
{
    LOCKED;
    Status s;
    if (initialized) return ALREADY_INITIALIZED;
    if (!props) return INVALID_PARAMETER;
    if ((s = switch_engine(props->engine_dir, props->vdf_dir, "initialize")) == SUCCESS) {
        initialized = 1;
        replace(&init_engine_dir, props->engine_dir);
        replace(&init_vdf_dir, props->vdf_dir);
    }
    return s;
}

Status SAVAPI_uninitialize(void)
{
    LOCKED;
    if (!initialized) return NOT_INITIALIZED;
    while (instances)
        free_instance(instances);
    free_engine(&eng);
    replace(&init_engine_dir, NULL);
    replace(&init_vdf_dir, NULL);
    free(malnames_path);
    malnames_path = NULL;
    for (int i = 0; i < G_COUNT; i++)
        replace(&global_opt[i], NULL);
    apc_reset();
    memset(&oa, 0, sizeof oa);
    initialized = 0;
    log_msg(LOG_INFO, "uninitialize: done");   /* the log callback stays registered */
    return SUCCESS;
}

Status SAVAPI_reload_engine(void)
{
    LOCKED;
    if (!initialized) return NOT_INITIALIZED;
    return switch_engine(init_engine_dir, init_vdf_dir, "reload engine");
}

Status SAVAPI_reload_engine_ex(GlobalInitProperties *props)
{
    LOCKED;
    if (!initialized) return NOT_INITIALIZED;
    if (!props) return INVALID_PARAMETER;
    return switch_engine(props->engine_dir, props->vdf_dir, "reload engine");
}

Status SAVAPI_APC_initialize(ApcInitData *data)
{
    LOCKED;
    if (!initialized) return NOT_INITIALIZED;
    if (apc.initialized) return ALREADY_INITIALIZED;
    if (!data) return INVALID_PARAMETER;
    apc.data = *data;
    apc.data.library_path = dup_or_null(data->library_path);
    apc.data.certificate_path = dup_or_null(data->certificate_path);
    apc.initialized = 1;
    return SUCCESS;
}

Status SAVAPI_APC_uninitialize(void)
{
    LOCKED;
    if (!apc.initialized) return NOT_INITIALIZED;
    apc_reset();
    return SUCCESS;
}

/*
 * On-access: only the bookkeeping (instances, callbacks, start/stop flags). The stand-in does no
 * file system filtering; that needs a device driver.
 */
Status SAVAPI_OA_initialize(OnAccessInitData *data)
{
    LOCKED;
    if (!initialized) return NOT_INITIALIZED;
    if (oa.initialized) return ALREADY_INITIALIZED;
    if (!data) return INVALID_PARAMETER;
    oa.threads = data->threads_number;
    oa.initialized = 1;
    return SUCCESS;
}

Status SAVAPI_OA_uninitialize(void)
{
    LOCKED;
    struct instance *in;
    if (!oa.initialized) return NOT_INITIALIZED;
    do {
        for (in = instances; in && !in->on_access; in = in->next)
            ;
        if (in) {
            if (oa.uninit_cb)
                oa.uninit_cb(in);
            free_instance(in);
        }
    } while (in);
    memset(&oa, 0, sizeof oa);
    return SUCCESS;
}

Status SAVAPI_OA_create_instances(oa_cb init_cb, oa_cb uninit_cb)
{
    LOCKED;
    if (!oa.initialized) return NOT_INITIALIZED;
    if (count_on_access() > 0) return INVALID_STATE;
    oa.init_cb = init_cb;
    oa.uninit_cb = uninit_cb;
    for (uint32_t i = 0; i < oa.threads; i++)
        new_instance(1);
    for (struct instance *in = instances; in; in = in->next)
        if (in->on_access && init_cb)
            init_cb(in);
    return SUCCESS;
}

Status SAVAPI_OA_start_scan(void)
{
    LOCKED;
    if (!oa.initialized) return NOT_INITIALIZED;
    if (count_on_access() == 0 || oa.started) return INVALID_STATE;
    oa.started = 1;
    return SUCCESS;
}

Status SAVAPI_OA_stop_scan(void)
{
    LOCKED;
    if (!oa.initialized) return NOT_INITIALIZED;
    if (!oa.started) return INVALID_STATE;
    oa.started = 0;
    return SUCCESS;
}

Status SAVAPI_set_log_callback(log_cb callback, int level, int user_data)
{
    LOCKED;
    log_callback = callback;
    log_min_level = level;
    log_user_data = user_data;
    return SUCCESS;
}

Status SAVAPI_get_version(SAVAPI_version *version)
{
    static const SAVAPI_version own = STANDIN_VERSION;
    if (!version) return INVALID_PARAMETER;
    *version = own;
    return SUCCESS;
}

Status SAVAPI_engine_versions_get(SAVAPI_version *engine, SAVAPI_version *min_engine, SAVAPI_version *vdf)
{
    LOCKED;
    static const SAVAPI_version min = MIN_ENGINE_VERSION;
    if (!initialized) return NOT_INITIALIZED;
    if (!engine || !min_engine || !vdf) return INVALID_PARAMETER;
    *engine = (SAVAPI_version){ eng.ave[0], eng.ave[1], eng.ave[2], eng.ave[3] };
    *min_engine = min;
    *vdf = (SAVAPI_version){ eng.vdf[0], eng.vdf[1], eng.vdf[2], eng.vdf[3] };
    return SUCCESS;
}

Status SAVAPI_extract_malware_names(const char *dir)
{
    LOCKED;
    char *path;
    FILE *f;
    int ok = 0;
    if (!initialized) return NOT_INITIALIZED;
    if (!dir) return INVALID_PARAMETER;
    path = join(dir, "malware.malnames");
    if ((f = fopen(path, "w"))) {
        for (size_t i = 0; i < eng.count; i++)
            fprintf(f, "%s\n", eng.sigs[i].name);
        ok = !ferror(f);
        ok = fclose(f) == 0 && ok;
    }
    if (!f || !ok) {
        log_msg(LOG_ERROR, "cannot write %s: %s", path, strerror(errno));
        free(path);
        return WRITE_FAILED;
    }
    free(malnames_path);
    malnames_path = path;
    return SUCCESS;
}

Status SAVAPI_global_set(int option, const char *value)
{
    LOCKED;
    enum kind kind = global_kind(option);
    if (!value) return INVALID_PARAMETER;
    if (kind == K_UNKNOWN) return UNKNOWN_OPTION;
    if (!valid_value(kind, value)) return INVALID_VALUE;
    /* Excepted files and processes are listed in full: wild cards are not supported. */
    if ((option == G_OA_EXCEPTED_FILES || option == G_OA_EXCEPTED_PROCESSES) && strchr(value, '*'))
        return INVALID_VALUE;
    replace(&global_opt[option], value);
    log_msg(LOG_INFO, "global option %d set to %s", option, value);
    return SUCCESS;
}

Status SAVAPI_create_instance(void **instance)
{
    LOCKED;
    if (!initialized) return NOT_INITIALIZED;
    if (!instance) return INVALID_PARAMETER;
    *instance = new_instance(0);
    return SUCCESS;
}

Status SAVAPI_release_instance(void **instance)
{
    LOCKED;
    struct instance *in = instance ? find_instance(*instance) : NULL;
    if (!in || in->on_access)   /* on-access instances belong to SAVAPI_OA_uninitialize */
        return INVALID_PARAMETER;
    free_instance(in);
    *instance = NULL;
    return SUCCESS;
}

Status SAVAPI_register_callback(void *instance, int type, scan_cb callback)
{
    LOCKED;
    struct instance *in = find_instance(instance);
    if (!in || type < 0 || type >= CB_COUNT) return INVALID_PARAMETER;
    in->cb[type] = callback;
    return SUCCESS;
}

Status SAVAPI_scan(void *instance, const char *file)
{
    LOCKED;
    struct instance *in;
    struct timespec t0;
    FILE *f = NULL;
    char *content = NULL;
    size_t size = 0, cap = 0;
    uint64_t n;
    unsigned long timeout;
    int answer = ANSWER_CLEAN;
    const char *name = NULL;

    if (!initialized) return NOT_INITIALIZED;
    if (!(in = find_instance(instance)) || !file) return INVALID_PARAMETER;
    clock_gettime(CLOCK_MONOTONIC, &t0);
    log_msg(LOG_DEBUG, "scan: %s", file);
    in->report_answer = ANSWER_CLEAN;
    replace(&in->report_name, NULL);

    fops_open((void **)&f, file, 0, NULL, &in->fops);
    while (f) {   /* read the whole content; a read error counts as a failed open */
        if (cap - size < 65536)
            content = realloc(content, cap = cap * 2 + 65536);
        if (fops_read(f, content + size, cap - size, &n, &in->fops) != 0)
            fops_close((void **)&f, &in->fops);
        else if (n == 0)
            break;
        else
            size += n;
    }
    if (!f) {
        report_error(in, ERR_LEVEL_ERROR, FILE_OPEN_FAILED);
        log_msg(LOG_ERROR, "cannot open %s: %s", file, strerror(in->fops.last_error));
        free(content);
        return FILE_OPEN_FAILED;
    }

    for (size_t i = 0; i < eng.count && !name; i++)
        if (memmem(content, size, eng.sigs[i].text, eng.sigs[i].len))
            name = eng.sigs[i].name, answer = ANSWER_INFECTED;
    if (size == 0)
        report_error(in, ERR_LEVEL_INFO, INFO_EMPTY_FILE);
    if (apc.initialized && in->cb[CB_APC_SCAN] && apc_scan(in, file, f, content, size, answer)) {
        answer = in->report_answer;
        name = in->report_name;
    }
    if (answer == ANSWER_CLEAN)
        name = NULL;
    else
        log_msg(LOG_WARNING, "detected %s in %s", name ? name : "(unnamed)", file);
    timeout = strtoul(in->opt[OPT_SCAN_TIMEOUT], NULL, 10);
    if (timeout > 0 && elapsed_ms(&t0) > (long)timeout)
        report_error(in, ERR_LEVEL_WARNING, WARN_SCAN_TIMEOUT);
    if (in->cb[CB_FILE_STATUS]) {
        FileStatusData fs = { file, answer, name };
        CallbackData cd = { CB_FILE_STATUS, &fs };
        in->cb[CB_FILE_STATUS](&cd);
    }
    fops_close((void **)&f, &in->fops);
    free(content);
    return SUCCESS;
}

Status SAVAPI_get(void *instance, int option, char *buffer, uint32_t *length)
{
    LOCKED;
    struct instance *in = find_instance(instance);
    char tmp[256];
    const char *value = tmp;
    size_t need;

    if (!in || !buffer || !length) return INVALID_PARAMETER;
    tmp[0] = '\0';
    switch (option) {
    case OPT_SAVAPI: {
        static const uint32_t own[4] = STANDIN_VERSION;
        format_version(tmp, sizeof tmp, own);
        break;
    }
    case OPT_AVE_VERSION: format_version(tmp, sizeof tmp, eng.ave); break;
    case OPT_VDF_VERSION: format_version(tmp, sizeof tmp, eng.vdf); break;
    case OPT_PID: snprintf(tmp, sizeof tmp, "%d", (int)getpid()); break;
    case OPT_EXPIRE: return NOT_AVAILABLE;   /* no licence key, so no expiry */
    case OPT_VDF_DATE: value = eng.vdf_date; break;
    case OPT_VDFSIGCOUNT: snprintf(tmp, sizeof tmp, "%zu", eng.count); break;
    case OPT_MALWARE_NAMES_FILE:
        if (!malnames_path) return NOT_AVAILABLE;
        value = malnames_path;
        break;
    case OPT_SELECTABLE_DETECT:
        for (int i = 0; i < NCAT; i++)
            if (!strcmp(in->opt[OPT_DETECT_ADSPY + i], "1"))
                snprintf(tmp + strlen(tmp), sizeof tmp - strlen(tmp), "%s%s", *tmp ? "," : "", categories[i][0]);
        break;
    case OPT_DETECT_ALLTYPES:
        value = "1";
        for (int i = 0; i < NCAT; i++)
            if (strcmp(in->opt[OPT_DETECT_ADSPY + i], "1"))
                value = "0";
        break;
    default:
        if (option >= OPT_DESCR_ADSPY && option < OPT_DESCR_ADSPY + NCAT)
            value = categories[option - OPT_DESCR_ADSPY][1];
        else if (option_kind(option) != K_UNKNOWN)
            value = in->opt[option];
        else return UNKNOWN_OPTION;
    }
    need = strlen(value) + 1;
    if (need > *length) {
        *length = (uint32_t)need;
        return BUFFER_TOO_SMALL;
    }
    memcpy(buffer, value, need);
    return SUCCESS;
}

Status SAVAPI_set(void *instance, int option, const char *value)
{
    LOCKED;
    struct instance *in = find_instance(instance);
    enum kind kind = option_kind(option);

    if (!in || !value) return INVALID_PARAMETER;
    if (kind == K_UNKNOWN) return UNKNOWN_OPTION;
    if (kind == K_READ_ONLY) return READ_ONLY_OPTION;
    if (!valid_value(kind, value)) return INVALID_VALUE;
    /* At most 100000 files per archive. */
    if (option == OPT_ARCHIVE_MAX_COUNT && strtoul(value, NULL, 10) > 100000) return INVALID_VALUE;
    if (option == OPT_DETECT_ALLTYPES) {
        for (int i = 0; i < NCAT; i++)
            replace(&in->opt[OPT_DETECT_ADSPY + i], value);
    } else {
        replace(&in->opt[option], value);
    }
    return SUCCESS;
}

Status SAVAPI_get_fops(void *instance, void **fops, void **fops_context)
{
    LOCKED;
    struct instance *in = find_instance(instance);
    if (!in || !fops || !fops_context) return INVALID_PARAMETER;
    *fops = (void *)&fops_table;
    *fops_context = &in->fops;
    return SUCCESS;
}

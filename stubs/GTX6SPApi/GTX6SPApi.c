/*
 * STAND-IN for the printer's native library (GTX6SPApi.dll), which cannot be had here. It is not
 * the maker's library: job files are its own simple format (a 30 dpi raster of the platen for each
 * ink layer), and each printer is a folder under $GTAPI_PRINTERS. Only the entries that src/ calls
 * are exported; every result is computed from the inputs and files. See README.md.
 */
#include <dirent.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#define STB_IMAGE_WRITE_IMPLEMENTATION
#define STB_IMAGE_WRITE_STATIC
#include <stb/stb_image_write.h>

enum { OK = 0, NO_PRINTER = -1001, NO_INPUT = -1002, NO_OUTPUT = -1003, BAD_ARG = -1004,
    DISABLED = -1201, EMPTY = -1202, PLATEN_DIFFERS = -3306, HIGHLIGHT_DIFFERS = -3307,
    DOUBLE_DIFFERS = -3308 };

/* Mirrors of src/GTDATA.cs and src/GTOPTION.cs: packed, bool as int32, strings as UTF-8 char[N]. */
#pragma pack(push, 1)
typedef struct
{
    char szJobName[128];
    char szDateTime[20];
    uint8_t byPrintMethod;
    char szPlatenSize[8];
    int32_t bPlatenHeight;
    uint8_t byPlatenHeightPos, byInk, bySubInk, byWInkVer, byColorMode;
    int32_t bEcoMode;
    uint8_t byResolution, byHighlight, byMask, byInkVolume, byDoublePrint;
    int32_t uiTime, uiWhiteness, bDivide;
    uint8_t byDivideSpan;
    int32_t bPause;
    uint8_t byPauseSpan;
    int32_t bMaterialBlack, bMultiple, bTransColor, colorTrans;
    uint8_t byTolerance, byMinWhite, byChoke;
    int32_t bNonBleed;
    uint8_t bySaturation, byBrightness, byContrast;
    int32_t iCyanBalance, iMagentaBalance, iYellowBalance, iBlackBalance;
    int32_t iSpecial1Balance, iSpecial2Balance;
    int32_t bUniPrint, uiInkColor, uiInkSpecial, uiInkWhite, uiCopies;
} GTDATA;

typedef struct
{
    char szFileName[260];
    char szJobName[128];
    uint8_t byPlatenSize, byInk, byWInkVer, byHighlight, byChoke, byDoublePrint;
    int32_t bPause, bDivide, bMultiple, bUniPrint;
    uint8_t byTransLayer;
    char szTransFile[260];
    int32_t uiReserved1, uiReserved2;
} GTOPTION;
#pragma pack(pop)

typedef struct { int32_t cx, cy; } GTSIZE;
typedef int32_t (*ENUMPROC)(const char *szItem);

/* A job in memory: its settings, layers of w x h RGB pixels (kind 0 colour, 1 white) and preview.
   wait is the part of uiTime that StackData added, kept when the job is written again. */
typedef struct
{
    GTDATA data;
    int32_t w, h, n, plen, wait;
    uint8_t *kind, **rgb, *png;
} JOB;

/* One of a ring of path buffers, so that callers need not free what they are given. */
static char *pool(void)
{
    static char buf[16][4096];
    static int k;
    return buf[k++ % 16];
}

/* A UTF-16 string (CharSet.Unicode) as UTF-8; NULL stays NULL. */
static const char *u8(const uint16_t *s)
{
    char *o, *p;
    if(!s)
        return NULL;
    o = p = pool();
    for(; *s && p < o + 4090; s++)
    {
        uint32_t c = *s;
        if(c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if(c < 0x80)
            *p++ = c;
        else if(c < 0x800)
            *p++ = 0xC0 | c >> 6;
        else if(c < 0x10000)
            *p++ = 0xE0 | c >> 12;
        else
            *p++ = 0xF0 | c >> 18;
        if(c >= 0x10000)
            *p++ = 0x80 | (c >> 12 & 63);
        if(c >= 0x800)
            *p++ = 0x80 | (c >> 6 & 63);
        if(c >= 0x80)
            *p++ = 0x80 | (c & 63);
    }
    *p = 0;
    return o;
}

static const char *sub(const char *dir, const char *name)
{
    char *p = pool();
    snprintf(p, 4096, "%s/%s", dir, name);
    return p;
}

static int is_dir(const char *path)
{
    struct stat st;
    return path && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* The whole file in memory, or NULL. */
static uint8_t *slurp(const char *path, int32_t *len)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    uint8_t *buf;
    long size;
    if(!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    buf = malloc(size + 1);
    *len = fread(buf, 1, size, f);
    fclose(f);
    return buf;
}

/* Writes text to a file: NULL skips it, "" is standard output. */
static int out_write(const uint16_t *file, const void *text, size_t len)
{
    const char *path = u8(file);
    FILE *f;
    if(!path)
        return OK;
    f = *path ? fopen(path, "wb") : stdout;
    if(!f)
        return NO_OUTPUT;
    fwrite(text, 1, len, f);
    return (f == stdout ? fflush(f) : fclose(f)) == 0 ? OK : NO_OUTPUT;
}

/* Platen size in inches, as CmdApi.GetPlatenSize gives it; unlisted codes are 14 x 16. */
static void platen(int code, int *w, int *h)
{
    static const int size[8][2] = { {16, 21}, {16, 18}, {14, 16}, {10, 12}, {7, 8}, {24, 24},
        {18, 22}, {24, 34} };
    *w = size[code < 8 ? code : 2][0];
    *h = size[code < 8 ? code : 2][1];
}

static int inked(const uint8_t *p)
{
    return p[0] != 255 || p[1] != 255 || p[2] != 255;
}

static void job_free(JOB *j)
{
    for(int i = 0; i < j->n; i++)
        free(j->rgb[i]);
    free(j->rgb);
    free(j->kind);
    free(j->png);
    memset(j, 0, sizeof *j);
}

/* Appends a layer, copied from src or without ink. */
static uint8_t *job_add(JOB *j, uint8_t kind, const uint8_t *src)
{
    size_t size = (size_t)j->w * j->h * 3;
    j->kind = realloc(j->kind, j->n + 1);
    j->rgb = realloc(j->rgb, (j->n + 1) * sizeof *j->rgb);
    j->kind[j->n] = kind;
    j->rgb[j->n] = malloc(size);
    if(src)
        memcpy(j->rgb[j->n], src, size);
    else
        memset(j->rgb[j->n], 255, size);
    return j->rgb[j->n++];
}

/* A job with from's settings and size, no layers and no preview. */
static void job_like(JOB *j, const JOB *from)
{
    memset(j, 0, sizeof *j);
    j->data = from->data;
    j->w = from->w;
    j->h = from->h;
    j->wait = from->wait;
}

/* Counts ink: the time the layers take and the inked pixels of each kind. */
static int32_t job_count(JOB *j, int32_t *colour, int32_t *white)
{
    int32_t rows = 0;
    *colour = *white = 0;
    for(int i = 0; i < j->n; i++)
    {
        for(int y = 0; y < j->h; y++)
        {
            int row = 0;
            for(int x = 0; x < j->w; x++)
            {
                if(inked(j->rgb[i] + ((size_t)y * j->w + x) * 3))
                {
                    row = 1;
                    ++*(j->kind[i] ? white : colour);
                }
            }
            rows += row;
        }
    }
    return rows;
}

static int job_read(const char *path, JOB *j)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    char magic[8];
    int32_t n = 0, colour, white;
    int ok;
    memset(j, 0, sizeof *j);
    if(!f)
        return NO_INPUT;
    ok = fread(magic, 8, 1, f) == 1 && !memcmp(magic, "GTAPIJOB", 8)
        && fread(&j->data, sizeof j->data, 1, f) == 1 && fread(&j->w, 4, 1, f) == 1
        && fread(&j->h, 4, 1, f) == 1 && fread(&n, 4, 1, f) == 1 && j->w > 0 && j->h > 0;
    for(int i = 0; ok && i < n; i++)
    {
        uint8_t kind;
        ok = fread(&kind, 1, 1, f) == 1
            && fread(job_add(j, kind, NULL), (size_t)j->w * j->h * 3, 1, f) == 1;
    }
    ok = ok && fread(&j->plen, 4, 1, f) == 1 && j->plen >= 0
        && (j->png = malloc(j->plen + 1)) && fread(j->png, 1, j->plen, f) == (size_t)j->plen;
    fclose(f);
    if(!ok)
    {
        job_free(j);
        return NO_INPUT;
    }
    j->wait = j->data.uiTime - 30 - job_count(j, &colour, &white);
    return OK;
}

/* Recomputes the settings that follow from the layers, then writes the job file. */
static int job_write(const char *path, JOB *j)
{
    GTDATA *d = &j->data;
    time_t now = time(NULL);
    int white = 0, colour = 0;
    FILE *f;
    d->uiTime = 30 + j->wait + job_count(j, &d->uiInkColor, &d->uiInkWhite);
    d->uiWhiteness = (int32_t)(100LL * d->uiInkWhite / ((int64_t)j->w * j->h));
    for(int i = 0; i < j->n; i++)
        *(j->kind[i] ? &white : &colour) = 1;
    d->byInk = white ? (colour ? 2 : 1) : 0;
    d->uiCopies = 1;
    strftime(d->szDateTime, sizeof d->szDateTime, "%Y/%m/%d %H:%M:%S", localtime(&now));
    f = path && *path ? fopen(path, "wb") : NULL;
    if(!f)
        return NO_OUTPUT;
    fwrite("GTAPIJOB", 8, 1, f);
    fwrite(d, sizeof *d, 1, f);
    fwrite(&j->w, 4, 1, f);
    fwrite(&j->h, 4, 1, f);
    fwrite(&j->n, 4, 1, f);
    for(int i = 0; i < j->n; i++)
    {
        fwrite(&j->kind[i], 1, 1, f);
        fwrite(j->rgb[i], (size_t)j->w * j->h * 3, 1, f);
    }
    fwrite(&j->plen, 4, 1, f);
    fwrite(j->png, 1, j->plen, f);
    return fclose(f) == 0 ? OK : NO_OUTPUT;
}

/* Reads two jobs; on failure both are left empty. */
static int job_read2(const uint16_t *in1, const uint16_t *in2, JOB *a, JOB *b)
{
    int r = job_read(u8(in1), a);
    memset(b, 0, sizeof *b);
    if(!r && (r = job_read(u8(in2), b)) != OK)
        job_free(a);
    return r;
}

/* ---- Print sessions: OpenPrinter, ProcessImage, ClosePrinter ---- */

typedef struct
{
    GTOPTION opt;
    JOB job, trans;
    char dir[4096];
} SESSION;

/* The folder of a printer, or NULL when there is none. */
static const char *printer_dir(const uint16_t *printer)
{
    const char *root = getenv("GTAPI_PRINTERS");
    const char *name = u8(printer);
    const char *dir;
    if(!root || !name || !*name)
        return NULL;
    dir = sub(root, name);
    return is_dir(dir) ? dir : NULL;
}

static int queue_add(const char *dir, JOB *j, int keep);

int GTX6SPOpenPrinter(void **hHandle, const uint16_t *szPrinter, GTOPTION opt)
{
    const char *dir = NULL;
    SESSION *s;
    GTDATA *d;
    int w, h;
    if(!hHandle)
        return BAD_ARG;
    if(!opt.szFileName[0] && !(dir = printer_dir(szPrinter)))
        return NO_PRINTER;
    s = calloc(1, sizeof *s);
    s->opt = opt;
    snprintf(s->dir, sizeof s->dir, "%s", dir ? dir : "");
    if(opt.byTransLayer == 2 && job_read(opt.szTransFile, &s->trans) != OK)
    {
        free(s);
        return NO_INPUT;
    }
    platen(opt.byPlatenSize, &w, &h);
    s->job.w = w * 30;
    s->job.h = h * 30;
    d = &s->job.data;
    memcpy(d->szJobName, opt.szJobName, sizeof d->szJobName);
    snprintf(d->szPlatenSize, sizeof d->szPlatenSize, "%dx%d", w, h);
    d->byInk = opt.byInk;
    d->byWInkVer = opt.byWInkVer;
    d->byHighlight = opt.byHighlight;
    d->byChoke = opt.byChoke;
    d->byDoublePrint = opt.byDoublePrint;
    d->bPause = opt.bPause;
    d->bDivide = opt.bDivide;
    d->bMultiple = opt.bMultiple;
    d->bUniPrint = opt.bUniPrint;
    if(opt.byInk == 1 || opt.byInk == 2)
        job_add(&s->job, 1, NULL);
    if(opt.byInk != 1)
        job_add(&s->job, 0, NULL);
    *hHandle = s;
    return OK;
}

/* Takes a strip of platen rows from y on, R, G, B a pixel, and keeps every 20th pixel and row. */
int GTX6SPProcessImage(void *hHandle, GTSIZE szBits, const uint8_t *pBits, int32_t iY)
{
    SESSION *s = hHandle;
    JOB *j, *t;
    if(!s || !pBits)
        return BAD_ARG;
    j = &s->job;
    t = &s->trans;
    for(int r = 0; r < szBits.cy; r++)
    {
        int row = iY + r;
        if(row < 0 || row % 20 || row / 20 >= j->h)
            continue;
        for(int x = 0; x < szBits.cx && x / 20 < j->w; x += 20)
        {
            const uint8_t *p = pBits + ((size_t)r * szBits.cx + x) * 3;
            size_t at = ((size_t)(row / 20) * j->w + x / 20) * 3;
            // Where the transparency job is dark, the image is transparent: no ink there.
            if(!inked(p) || (t->n && t->w == j->w && t->h == j->h && t->rgb[0][at] < 128))
                continue;
            for(int i = 0; i < j->n; i++)
                memcpy(j->rgb[i] + at, p, 3);
        }
    }
    return OK;
}

int GTX6SPClosePrinter(void *hHandle)
{
    SESSION *s = hHandle;
    int r;
    if(!s)
        return BAD_ARG;
    r = s->opt.szFileName[0] ? job_write(s->opt.szFileName, &s->job) : queue_add(s->dir, &s->job, 0);
    job_free(&s->job);
    job_free(&s->trans);
    free(s);
    return r;
}

/* ---- Job files ---- */

/* An RGBA picture of the layers, colour over white, fitted into limit (0 x 0: raster size). */
static int write_preview(const JOB *j, const char *path, GTSIZE limit)
{
    int w = j->w, h = j->h;
    uint8_t *img;
    int ok;
    if(limit.cx > 0 && limit.cy > 0)
    {
        if((int64_t)limit.cx * j->h <= (int64_t)limit.cy * j->w)
        {
            w = limit.cx;
            h = j->h * limit.cx / j->w;
        }
        else
        {
            h = limit.cy;
            w = j->w * limit.cy / j->h;
        }
        w = w < 1 ? 1 : w;
        h = h < 1 ? 1 : h;
    }
    img = calloc((size_t)w * h, 4);
    for(int kind = 1; kind >= 0; kind--)
    {
        for(int i = 0; i < j->n; i++)
        {
            if(j->kind[i] != kind)
                continue;
            for(int y = 0; y < h; y++)
            {
                for(int x = 0; x < w; x++)
                {
                    const uint8_t *p = j->rgb[i] + ((size_t)(y * j->h / h) * j->w + x * j->w / w) * 3;
                    uint8_t *q = img + ((size_t)y * w + x) * 4;
                    if(!inked(p))
                        continue;
                    q[0] = kind ? 255 : p[0];
                    q[1] = kind ? 255 : p[1];
                    q[2] = kind ? 255 : p[2];
                    q[3] = 255;
                }
            }
        }
    }
    ok = stbi_write_png(path, w, h, 4, img, w * 4);
    free(img);
    return ok ? OK : NO_OUTPUT;
}

int GTX6SPExtractData(const uint16_t *ArpFile, GTDATA *Data, const uint16_t *szImgFile, GTSIZE szLimit)
{
    JOB j;
    int r = job_read(u8(ArpFile), &j);
    if(r)
        return r;
    if(Data)
        *Data = j.data;
    if(szImgFile)
        r = write_preview(&j, u8(szImgFile), szLimit);
    job_free(&j);
    return r;
}

int GTX6SPPrintTime(const uint16_t *szArpFile, const uint16_t *szTimeFile)
{
    JOB j;
    char text[32];
    int r = job_read(u8(szArpFile), &j);
    if(r)
        return r;
    snprintf(text, sizeof text, "%d\n", j.data.uiTime);
    job_free(&j);
    return szTimeFile ? out_write(szTimeFile, text, strlen(text)) : NO_OUTPUT;
}

int GTX6SPAddPreview(const uint16_t *szArpFile, const uint16_t *szPreviewFile, const uint16_t *szArpFileOut)
{
    JOB j;
    uint8_t *png;
    int32_t len = 0;
    int r = job_read(u8(szArpFile), &j);
    if(r)
        return r;
    if(!(png = slurp(u8(szPreviewFile), &len)))
        r = NO_INPUT;
    else
    {
        free(j.png);
        j.png = png;
        j.plen = len;
        r = job_write(u8(szArpFileOut), &j);
    }
    job_free(&j);
    return r;
}

int GTX6SPSeparateData(const uint16_t *szArpFileIn, const uint16_t *szArpFileOut1, const uint16_t *szArpFileOut2)
{
    const uint16_t *outs[2] = { szArpFileOut2, szArpFileOut1 };
    JOB j, o;
    int r = job_read(u8(szArpFileIn), &j);
    for(int kind = 1; !r && kind >= 0; kind--)
    {
        if(!outs[kind])
            continue;
        job_like(&o, &j);
        for(int i = 0; i < j.n; i++)
        {
            if(j.kind[i] == kind)
                job_add(&o, kind, j.rgb[i]);
        }
        r = job_write(u8(outs[kind]), &o);
        job_free(&o);
    }
    job_free(&j);
    return r;
}

/* in1's layers then in2's, settings from in1; highlight < 0 keeps in1's byHighlight. */
static int stack(const uint16_t *in1, const uint16_t *in2, int wait, int highlight, const uint16_t *out)
{
    JOB a, b;
    int r = job_read2(in1, in2, &a, &b);
    if(!r && (a.w != b.w || a.h != b.h))
        r = PLATEN_DIFFERS;
    if(!r)
    {
        for(int i = 0; i < b.n; i++)
            job_add(&a, b.kind[i], b.rgb[i]);
        a.wait += b.wait + wait;
        if(highlight >= 0)
            a.data.byHighlight = highlight;
        r = job_write(u8(out), &a);
    }
    job_free(&a);
    job_free(&b);
    return r;
}

int GTX6SPStackData(const uint16_t *szArpFileIn1, const uint16_t *szArpFileIn2, int32_t nWait, const uint16_t *szArpFileOut)
{
    return stack(szArpFileIn1, szArpFileIn2, nWait, -1, szArpFileOut);
}

int GTX6SPStackData_MMB(const uint16_t *szArpFileIn1, const uint16_t *szArpFileIn2, int32_t nWait, uint8_t byHighlight, const uint16_t *szArpFileOut)
{
    return stack(szArpFileIn1, szArpFileIn2, nWait, byHighlight, szArpFileOut);
}

/* One pass of both jobs: the layers of each kind overlaid, in2's ink over in1's. */
int GTX6SPGatherData(const uint16_t *szArpFileIn1, const uint16_t *szArpFileIn2, const uint16_t *szArpFileOut)
{
    JOB a, b, o;
    int r = job_read2(szArpFileIn1, szArpFileIn2, &a, &b);
    if(!r && (a.w != b.w || a.h != b.h))
        r = PLATEN_DIFFERS;
    else if(!r && a.data.byHighlight != b.data.byHighlight)
        r = HIGHLIGHT_DIFFERS;
    else if(!r && a.data.byDoublePrint != b.data.byDoublePrint)
        r = DOUBLE_DIFFERS;
    if(!r)
    {
        JOB *src[2] = { &a, &b };
        job_like(&o, &a);
        for(int kind = 1; kind >= 0; kind--)
        {
            uint8_t *dst = NULL;
            for(int k = 0; k < 2; k++)
            {
                for(int i = 0; i < src[k]->n; i++)
                {
                    if(src[k]->kind[i] != kind)
                        continue;
                    if(!dst)
                    {
                        dst = job_add(&o, kind, src[k]->rgb[i]);
                        continue;
                    }
                    for(size_t p = 0; p < (size_t)o.w * o.h * 3; p += 3)
                    {
                        if(inked(src[k]->rgb[i] + p))
                            memcpy(dst + p, src[k]->rgb[i] + p, 3);
                    }
                }
            }
        }
        r = job_write(u8(szArpFileOut), &o);
        job_free(&o);
    }
    job_free(&a);
    job_free(&b);
    return r;
}

int GTX6SPReversalData(const uint16_t *szArpFileIn, const uint16_t *szArpFileOut, uint8_t byDoublePrint)
{
    JOB j;
    int r = job_read(u8(szArpFileIn), &j);
    if(r)
        return r;
    for(int i = 0, k = j.n - 1; i < k; i++, k--)
    {
        uint8_t kind = j.kind[i], *rgb = j.rgb[i];
        j.kind[i] = j.kind[k];
        j.rgb[i] = j.rgb[k];
        j.kind[k] = kind;
        j.rgb[k] = rgb;
    }
    j.data.byDoublePrint = byDoublePrint;
    r = job_write(u8(szArpFileOut), &j);
    job_free(&j);
    return r;
}

int GTX6SPPolyEData(const uint16_t *szArpFileIn, const uint16_t *szArpFileOut, int32_t nType)
{
    JOB j;
    int r;
    if(nType < 0 || nType > 4)
        return BAD_ARG;
    if((r = job_read(u8(szArpFileIn), &j)) != OK)
        return r;
    j.data.byHighlight = 5 + 2 * nType;
    r = job_write(u8(szArpFileOut), &j);
    job_free(&j);
    return r;
}

/* ---- Printers: folders under $GTAPI_PRINTERS with identity, state, queue/ and log ---- */

enum { PRINTING, MENULOCK, TRAY, HEIGHT, PLATEN, CIRCULATION, CLEANING, FLUSH, NEXT, NSTATE };
static const char *const stateKeys[NSTATE] = { "printing", "menulock", "tray", "height", "platen",
    "circulation", "cleaning", "flush", "next" };

/* Reads key=value lines: each of the n keys that is found gets its value in vals. */
static int kv_read(const char *path, const char *const *keys, int n, char (*vals)[256])
{
    char line[512];
    FILE *f = fopen(path, "r");
    if(!f)
        return NO_INPUT;
    while(fgets(line, sizeof line, f))
    {
        char *value = strchr(line, '=');
        if(!value)
            continue;
        *value++ = 0;
        value[strcspn(value, "\r\n")] = 0;
        for(int i = 0; i < n; i++)
        {
            if(!strcmp(line, keys[i]))
                snprintf(vals[i], 256, "%s", value);
        }
    }
    fclose(f);
    return OK;
}

static void state_load(const char *dir, int *st)
{
    static const int defaults[NSTATE] = { 1, 0, 0, 0, 0, 0, 0, 0, 1 };
    char vals[NSTATE][256] = { { 0 } };
    kv_read(sub(dir, "state"), stateKeys, NSTATE, vals);
    for(int i = 0; i < NSTATE; i++)
        st[i] = vals[i][0] ? atoi(vals[i]) : defaults[i];
}

static void state_save(const char *dir, const int *st)
{
    FILE *f = fopen(sub(dir, "state"), "w");
    for(int i = 0; f && i < NSTATE; i++)
        fprintf(f, "%s=%d\n", stateKeys[i], st[i]);
    if(f)
        fclose(f);
}

static void log_add(const char *dir, const char *category, const char *format, ...)
{
    FILE *f = fopen(sub(dir, "log"), "a");
    va_list args;
    if(!f)
        return;
    fprintf(f, "%lld\t%s\t", (long long)time(NULL), category);
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    fclose(f);
}

/* The number of queued jobs; oldest, when given, gets the path of the first. */
static int queue_scan(const char *dir, char *oldest)
{
    struct dirent **list;
    int n = scandir(sub(dir, "queue"), &list, NULL, alphasort), count = 0;
    for(int i = 0; i < n; i++)
    {
        if(list[i]->d_name[0] != '.' && !count++ && oldest)
            snprintf(oldest, 4096, "%s/queue/%s", dir, list[i]->d_name);
        free(list[i]);
    }
    if(n >= 0)
        free(list);
    return count;
}

/* Queues a job under the next number; a kept job stays queued after it is printed. */
static int queue_add(const char *dir, JOB *j, int keep)
{
    int st[NSTATE], r;
    char *path = pool();
    state_load(dir, st);
    mkdir(sub(dir, "queue"), 0777);
    snprintf(path, 4096, "%s/queue/%06d%s.arx6", dir, st[NEXT], keep ? ".keep" : "");
    if((r = job_write(path, j)) != OK)
        return r;
    st[NEXT]++;
    state_save(dir, st);
    log_add(dir, "print", "received %.128s", j->data.szJobName);
    return OK;
}

/* Prints (print) or drops the oldest queued job. */
static int queue_take(const char *dir, int print, int p2)
{
    char path[4096];
    JOB j;
    int r;
    if(!queue_scan(dir, path))
        return EMPTY;
    if((r = job_read(path, &j)) != OK)
        return r;
    if(print)
        log_add(dir, "print", "printed %.128s %ds", j.data.szJobName, j.data.uiTime);
    else
        log_add(dir, "operation", "cancelled %.128s [%d]", j.data.szJobName, p2);
    if(!print || !strstr(path, ".keep."))
        remove(path);
    job_free(&j);
    return OK;
}

static int print_data(const uint16_t *printer, const uint16_t *arp, const uint16_t *name, int keep)
{
    const char *dir = printer_dir(printer);
    int st[NSTATE], r;
    JOB j;
    if(!dir)
        return NO_PRINTER;
    if((r = job_read(u8(arp), &j)) != OK)
        return r;
    state_load(dir, st);
    if(!st[PRINTING])
        r = DISABLED;
    else
    {
        if(name)
            snprintf(j.data.szJobName, sizeof j.data.szJobName, "%s", u8(name));
        r = queue_add(dir, &j, keep);
    }
    job_free(&j);
    return r;
}

int GTX6SPPrintData(const uint16_t *szPrinter, const uint16_t *szArpFile, const uint16_t *szJobName)
{
    return print_data(szPrinter, szArpFile, szJobName, 0);
}

int GTX6SPPrintData_AJD(const uint16_t *szPrinter, const uint16_t *szArpFile, uint8_t byAutoJobDelete)
{
    return print_data(szPrinter, szArpFile, NULL, byAutoJobDelete == 2);
}

int GTX6SPControlPrinter(const uint16_t *szPrinter, int32_t nType, int32_t nParam1, int32_t nParam2)
{
    const char *dir = printer_dir(szPrinter);
    int st[NSTATE], r = OK;
    if(!dir)
        return NO_PRINTER;
    state_load(dir, st);
    switch(nType)
    {
    case 0:
    case 1:
    case 7:
    {
        int counter = nType == 0 ? CIRCULATION : nType == 1 ? CLEANING : FLUSH;
        st[counter]++;
        log_add(dir, "maintenance", "%s [%d]", stateKeys[counter], nParam2);
        break;
    }
    case 2:
    case 3:
        st[PRINTING] = nType == 3;
        log_add(dir, "operation", "printing %s [%d]", nType == 3 ? "enabled" : "disabled", nParam2);
        break;
    case 4:
    case 5:
        st[MENULOCK] = nType == 4;
        log_add(dir, "operation", "menu %s [%d]", nType == 4 ? "locked" : "unlocked", nParam2);
        break;
    case 101:
        st[HEIGHT] = nParam1;
        log_add(dir, "operation", "platen height %d [%d]", nParam1, nParam2);
        break;
    case 102:
        st[PLATEN] = nParam1 != 0;
        log_add(dir, "operation", "platen %s [%d]", nParam1 ? "disconnected" : "connected", nParam2);
        break;
    case 10:
        r = queue_take(dir, 1, nParam2);
        break;
    case 103:
        if(nParam1 == 6 || nParam1 == 3)
            r = queue_take(dir, nParam1 == 6, nParam2);
        else if(nParam1 == 2)
        {
            st[TRAY] = !st[TRAY];
            log_add(dir, "operation", "tray %s [%d]", st[TRAY] ? "out" : "in", nParam2);
        }
        else
            r = BAD_ARG;
        break;
    default:
        r = BAD_ARG;
    }
    if(!r)
        state_save(dir, st);
    return r;
}

int GTX6SPGetStatus(const uint16_t *szPrinter, const uint16_t *szStatFile, const uint16_t *szOptFile, const uint16_t *szMaintFile)
{
    const char *dir = printer_dir(szPrinter);
    char stat[256], opt[256], maint[256];
    int st[NSTATE], r;
    if(!dir)
        return NO_PRINTER;
    state_load(dir, st);
    snprintf(stat, sizeof stat, "printing=%s\nmenu=%s\ntray=%s\nqueue=%d\n",
        st[PRINTING] ? "enabled" : "disabled", st[MENULOCK] ? "locked" : "unlocked",
        st[TRAY] ? "out" : "in", queue_scan(dir, NULL));
    snprintf(opt, sizeof opt, "height=%d\nplaten=%s\n", st[HEIGHT], st[PLATEN] ? "disconnected" : "connected");
    snprintf(maint, sizeof maint, "circulation=%d\ncleaning=%d\nflush=%d\n", st[CIRCULATION], st[CLEANING], st[FLUSH]);
    r = out_write(szStatFile, stat, strlen(stat));
    if(!r)
        r = out_write(szOptFile, opt, strlen(opt));
    return r ? r : out_write(szMaintFile, maint, strlen(maint));
}

int GTX6SPGetNumber(const uint16_t *szPrinter, const uint16_t *szDigitFile, const uint16_t *szSerialFile, const uint16_t *szMacFile)
{
    static const char *const keys[3] = { "version", "serial", "mac" };
    const uint16_t *files[3] = { szDigitFile, szSerialFile, szMacFile };
    const char *dir = printer_dir(szPrinter);
    char vals[3][256] = { { 0 } };
    int r;
    if(!dir)
        return NO_PRINTER;
    r = kv_read(sub(dir, "identity"), keys, 3, vals);
    for(int i = 0; !r && i < 3; i++)
    {
        strcat(vals[i], "\n");
        r = out_write(files[i], vals[i], strlen(vals[i]));
    }
    return r;
}

int GTX6SPGetLog(const uint16_t *szPrinter, const uint16_t *szFile)
{
    const char *dir = printer_dir(szPrinter);
    int32_t len = 0;
    uint8_t *text;
    int r;
    if(!dir)
        return NO_PRINTER;
    text = slurp(sub(dir, "log"), &len);
    r = out_write(szFile, text ? text : (uint8_t *)"", len);
    free(text);
    return r;
}

/* Copies each category's lines whose time lies in [start, end] (0: open) to its file. */
int GTX6SPPickLog(const uint16_t *szLogFile, const uint16_t *szPrintFile, const uint16_t *szOperFile, const uint16_t *szMaintFile, int64_t timeStart, int64_t timeEnd)
{
    static const char *const categories[3] = { "print", "operation", "maintenance" };
    const uint16_t *files[3] = { szPrintFile, szOperFile, szMaintFile };
    const char *path = u8(szLogFile);
    FILE *f = path ? fopen(path, "r") : NULL, *mem[3];
    char line[4096], *text[3];
    size_t len[3];
    int r = OK;
    if(!f)
        return NO_INPUT;
    for(int i = 0; i < 3; i++)
        mem[i] = open_memstream(&text[i], &len[i]);
    while(fgets(line, sizeof line, f))
    {
        char *tab = strchr(line, '\t');
        long long t = atoll(line);
        if(!tab || (timeStart && t < timeStart) || (timeEnd && t > timeEnd))
            continue;
        for(int i = 0; i < 3; i++)
        {
            size_t n = strlen(categories[i]);
            if(!strncmp(tab + 1, categories[i], n) && tab[1 + n] == '\t')
                fputs(line, mem[i]);
        }
    }
    fclose(f);
    for(int i = 0; i < 3; i++)
    {
        fclose(mem[i]);
        if(!r)
            r = out_write(files[i], text[i], len[i]);
        free(text[i]);
    }
    return r;
}

/* Reports each printer folder's name until the callback returns false; gives their count. */
int GTX6SPEnumPrinters(ENUMPROC EnumPrinterProc)
{
    const char *root = getenv("GTAPI_PRINTERS");
    DIR *d = root ? opendir(root) : NULL;
    struct dirent *e;
    int n = 0;
    while(d && (e = readdir(d)))
    {
        if(e->d_name[0] == '.' || !is_dir(sub(root, e->d_name)))
            continue;
        n++;
        if(!EnumPrinterProc || !EnumPrinterProc(e->d_name))
            break;
    }
    if(d)
        closedir(d);
    return n;
}

/* Stand-in for the c-tree ISAM library, which is outside code and can't be had here.
 * It holds only the functions that the Dbi layer (Module1) calls, and does their work.
 *
 * A table is one plain-text file, named after the table, that a person can write by hand:
 *   field NAME int            a 4-byte integer field
 *   field NAME string LENGTH  a fixed-length string field
 *   index NAME FIELD          an index over one field
 *   data                      then one record a line, its values split by '|'
 * Lines starting with '#' are comments. The file is read whole on open and held in memory.
 * A data file opened at number N has its indexes at N+1, N+2, ...; first, next, equal,
 * greater and less follow each index's key order (integers by value, strings byte by byte,
 * equal keys in file order). INTISAM's sizes are taken and not needed: open files are
 * kept in a list. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAXFLD 32
#define MAXIDX 8
#define NAMELEN 32
#define FT_INT 1
#define FT_STRING 2

#define NOT_INITIALISED 10
#define FILE_NOT_FOUND 12
#define BAD_FORMAT 13
#define BAD_FILE_NUMBER 15
#define BUFFER_TOO_SMALL 16
#define NO_RECORD 101

typedef struct { char name[NAMELEN]; int offset; short type; short length; } FIELD;   /* GETDODA */
typedef struct { int reclen; short nidx; short keyfield[MAXIDX]; char keyname[MAXIDX][NAMELEN]; } IFIL;   /* GETIFIL */

typedef struct TABLE
{
    short filno;
    int nfld, nrec, cur[MAXIDX];
    FIELD fld[MAXFLD];
    IFIL ifil;
    char *recs;
    int *order[MAXIDX];
    struct TABLE *next;
} TABLE;

static TABLE *tables;
static int initialised;

static TABLE *table_of(short filno, int key)
{
    TABLE *t;
    for (t = tables; t; t = t->next)
        if (key ? filno > t->filno && filno <= t->filno + t->ifil.nidx : filno == t->filno)
            return t;
    return NULL;
}

static char *key_of(TABLE *t, int k, int rec)
{
    return t->recs + (size_t)rec * t->ifil.reclen + t->fld[t->ifil.keyfield[k]].offset;
}

static int key_cmp(TABLE *t, int k, const char *a, const char *b)
{
    FIELD *f = &t->fld[t->ifil.keyfield[k]];
    int x, y;
    if (f->type == FT_STRING)
        return memcmp(a, b, f->length);
    memcpy(&x, a, 4);
    memcpy(&y, b, 4);
    return (x > y) - (x < y);
}

static void table_free(TABLE *t)
{
    int k;
    for (k = 0; k < MAXIDX; k++)
        free(t->order[k]);
    free(t->recs);
    free(t);
}

static int parse_header(TABLE *t, char *line)
{
    char a[NAMELEN], b[NAMELEN];
    int len = 0, i;
    FIELD *f = &t->fld[t->nfld];
    if (sscanf(line, "field %31s %31s %d", a, b, &len) >= 2 && t->nfld < MAXFLD)
    {
        if (strcmp(b, "int") == 0)
            f->type = FT_INT, f->length = 4;
        else if (strcmp(b, "string") == 0 && len > 0)
            f->type = FT_STRING, f->length = (short)len;
        else
            return 0;
        strcpy(f->name, a);
        f->offset = t->ifil.reclen;
        t->ifil.reclen += f->length;
        t->nfld++;
        return 1;
    }
    if (sscanf(line, "index %31s %31s", a, b) == 2 && t->ifil.nidx < MAXIDX)
    {
        for (i = 0; i < t->nfld && strcmp(t->fld[i].name, b) != 0; i++)
            ;
        if (i == t->nfld)
            return 0;
        strcpy(t->ifil.keyname[t->ifil.nidx], a);
        t->ifil.keyfield[t->ifil.nidx++] = (short)i;
        return 1;
    }
    return line[0] == '#' || line[0] == 0;
}

static int parse_record(TABLE *t, char *line)
{
    char *rec, *value = line, *end;
    int i;
    rec = realloc(t->recs, (size_t)(t->nrec + 1) * t->ifil.reclen);
    if (!rec)
        return 0;
    t->recs = rec;
    rec += (size_t)t->nrec++ * t->ifil.reclen;
    memset(rec, 0, t->ifil.reclen);
    for (i = 0; i < t->nfld && value; i++)
    {
        end = strchr(value, '|');
        if (end)
            *end++ = 0;
        if (t->fld[i].type == FT_INT)
            *(int *)(rec + t->fld[i].offset) = atoi(value);
        else
            strncpy(rec + t->fld[i].offset, value, t->fld[i].length);
        value = end;
    }
    return 1;
}

short INTISAM(short bufs, short fils, short sect)
{
    initialised = 1;
    return 0;
}

short OPNRFIL(short filno, char *name, short mode)
{
    char line[4096];
    int data = 0, ok = 1, k, i, j;
    FILE *fp;
    TABLE *t, *u;
    if (!initialised)
        return NOT_INITIALISED;
    fp = fopen(name, "r");
    if (!fp)
        return FILE_NOT_FOUND;
    t = calloc(1, sizeof(TABLE));
    t->filno = filno;
    while (ok && fgets(line, sizeof line, fp))
    {
        line[strcspn(line, "\r\n")] = 0;
        if (data)
            ok = line[0] == 0 || parse_record(t, line);
        else if (strcmp(line, "data") == 0)
            data = 1;
        else
            ok = parse_header(t, line);
    }
    fclose(fp);
    if (!ok || !data || t->nfld == 0)
    {
        table_free(t);
        return BAD_FORMAT;
    }
    for (k = 0; k < t->ifil.nidx; k++)
    {
        t->order[k] = malloc(sizeof(int) * (t->nrec + 1));
        for (i = 0; i < t->nrec; i++)
        {
            for (j = i; j > 0 && key_cmp(t, k, key_of(t, k, t->order[k][j - 1]), key_of(t, k, i)) > 0; j--)
                t->order[k][j] = t->order[k][j - 1];
            t->order[k][j] = i;
        }
    }
    for (u = tables; u; u = u->next)
        if (filno <= u->filno + u->ifil.nidx && u->filno <= filno + t->ifil.nidx)
        {
            table_free(t);
            return BAD_FILE_NUMBER;
        }
    t->next = tables;
    tables = t;
    return 0;
}

int GETDODA(short filno, int buflen, void *buf, short mode)
{
    TABLE *t = table_of(filno, 0);
    int n;
    if (!t)
        return 0;
    n = buflen / (int)sizeof(FIELD) < t->nfld ? buflen / (int)sizeof(FIELD) : t->nfld;
    memcpy(buf, t->fld, n * sizeof(FIELD));
    return t->nfld;
}

int GETIFIL(short filno, int buflen, void *buf)
{
    TABLE *t = table_of(filno, 0);
    if (!t)
        return BAD_FILE_NUMBER;
    if (buflen < (int)sizeof(IFIL))
        return BUFFER_TOO_SMALL;
    memcpy(buf, &t->ifil, sizeof(IFIL));
    return 0;
}

/* Makes position pos of index keyno the current one and reads its record. */
static short read_at(short keyno, int pos, void *recptr)
{
    TABLE *t = table_of(keyno, 1);
    int k;
    if (!t)
        return BAD_FILE_NUMBER;
    k = keyno - t->filno - 1;
    if (pos < 0 || pos >= t->nrec)
        return NO_RECORD;
    t->cur[k] = pos;
    memcpy(recptr, t->recs + (size_t)t->order[k][pos] * t->ifil.reclen, t->ifil.reclen);
    return 0;
}

/* want: 1 keys below the target, 2 equal to it, 4 above it; the first such key, or the last. */
static short find(short keyno, void *target, void *recptr, int want, int last)
{
    TABLE *t = table_of(keyno, 1);
    int k, i, c, hit = -1;
    if (!t)
        return BAD_FILE_NUMBER;
    k = keyno - t->filno - 1;
    for (i = 0; i < t->nrec && (last || hit < 0); i++)
    {
        c = key_cmp(t, k, key_of(t, k, t->order[k][i]), target);
        if (want & (c < 0 ? 1 : c == 0 ? 2 : 4))
            hit = i;
    }
    return read_at(keyno, hit, recptr);
}

short FRSREC(short keyno, void *recptr) { return read_at(keyno, 0, recptr); }

short NXTREC(short keyno, void *recptr)
{
    TABLE *t = table_of(keyno, 1);
    return t ? read_at(keyno, t->cur[keyno - t->filno - 1] + 1, recptr) : BAD_FILE_NUMBER;
}

short EQLREC(short keyno, void *target, void *recptr) { return find(keyno, target, recptr, 2, 0); }
short GTREC(short keyno, void *target, void *recptr) { return find(keyno, target, recptr, 4, 0); }
short GTEREC(short keyno, void *target, void *recptr) { return find(keyno, target, recptr, 6, 0); }
short LTREC(short keyno, void *target, void *recptr) { return find(keyno, target, recptr, 1, 1); }
short LTEREC(short keyno, void *target, void *recptr) { return find(keyno, target, recptr, 3, 1); }

short CLRFIL(short datno)
{
    TABLE **p;
    for (p = &tables; *p; p = &(*p)->next)
        if ((*p)->filno == datno)
        {
            TABLE *t = *p;
            *p = t->next;
            table_free(t);
            return 0;
        }
    return BAD_FILE_NUMBER;
}

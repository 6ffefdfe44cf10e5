/*
 * Stand-in for CSDLite's native dial-up helper cndlite.dll (Windows RAS), built by gcc into
 * libcndlite.so beside the programs. It holds the nine entry points that csdlite.CSDial imports.
 *
 * The dial-up entries and their speeds (bit/s) come from a phonebook file named by the
 * environment variable CNDLITE_PHONEBOOK, one "name=speed" line per entry. Dialing, connected
 * and hung-up connections are kept in the state file "<phonebook>.state", so every process sees
 * the same connections. A dialed entry goes through one dialing state before it is connected.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/file.h>
#include <unistd.h>

#define DELIM "!+@%*&#(*&$%_+"
#define RASCS_AUTHENTICATE 6u
#define RASCS_CONNECTED 0x2000u
#define NULL_STATE 0xffffu
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623
#define MAX_CONNS 64
#define NAME_LEN 256

typedef struct
{
    char state;              /* 'D' dialing, 'C' connected */
    uint32_t handle;
    char name[NAME_LEN];
} conn_t;

static const char *phonebook_path(void)
{
    return getenv("CNDLITE_PHONEBOOK");
}

/* Returns the speed of a phonebook entry, or -1 when the entry is not in the phonebook. */
static long long phonebook_speed(const char *entry)
{
    const char *path = phonebook_path();
    char line[NAME_LEN + 32];
    long long speed = -1;
    FILE *f = path ? fopen(path, "r") : NULL;
    if (f == NULL || entry == NULL)
    {
        if (f) fclose(f);
        return -1;
    }
    while (speed < 0 && fgets(line, sizeof line, f))
    {
        char *eq = strrchr(line, '=');
        if (eq == NULL) continue;
        *eq = '\0';
        if (strcmp(line, entry) == 0) speed = atoll(eq + 1);
    }
    fclose(f);
    return speed;
}

/* Opens the state file locked; the connections are read into conns. */
static FILE *open_state(conn_t *conns, int *count)
{
    char path[4096];
    FILE *f;
    char line[NAME_LEN + 32];
    *count = 0;
    if (phonebook_path() == NULL) return NULL;
    snprintf(path, sizeof path, "%s.state", phonebook_path());
    f = fopen(path, "a+");
    if (f == NULL) return NULL;
    flock(fileno(f), LOCK_EX);
    rewind(f);
    while (*count < MAX_CONNS && fgets(line, sizeof line, f))
    {
        conn_t *c = &conns[*count];
        char *name = strchr(line + 2, ' ');
        if (name == NULL) continue;
        line[strcspn(line, "\n")] = '\0';
        c->state = line[0];
        c->handle = (uint32_t)strtoul(line + 2, NULL, 10);
        snprintf(c->name, NAME_LEN, "%s", name + 1);
        (*count)++;
    }
    return f;
}

/* Writes the connections back and releases the lock. */
static void close_state(FILE *f, conn_t *conns, int count, int changed)
{
    int i;
    if (f == NULL) return;
    if (changed)
    {
        if (ftruncate(fileno(f), 0) == 0)
        {
            for (i = 0; i < count; i++)
                fprintf(f, "%c %u %s\n", conns[i].state, conns[i].handle, conns[i].name);
        }
        fflush(f);
    }
    flock(fileno(f), LOCK_UN);
    fclose(f);
}

/* Joins the names of the connections in the given state (0 for all phonebook entries). */
static int join_names(char *buf, int bufSize, char state)
{
    conn_t conns[MAX_CONNS];
    int count = 0, found = 0, i;
    buf[0] = '\0';
    if (state == 0)
    {
        char line[NAME_LEN + 32];
        FILE *f = phonebook_path() ? fopen(phonebook_path(), "r") : NULL;
        if (f == NULL) return 0;
        while (fgets(line, sizeof line, f))
        {
            char *eq = strrchr(line, '=');
            if (eq == NULL) continue;
            *eq = '\0';
            if ((int)(strlen(buf) + strlen(line) + strlen(DELIM)) >= bufSize) break;
            if (found++) strcat(buf, DELIM);
            strcat(buf, line);
        }
        fclose(f);
        return found;
    }
    close_state(open_state(conns, &count), conns, count, 0);
    for (i = 0; i < count; i++)
    {
        if (conns[i].state != state) continue;
        if ((int)(strlen(buf) + strlen(conns[i].name) + strlen(DELIM)) >= bufSize) break;
        if (found++) strcat(buf, DELIM);
        strcat(buf, conns[i].name);
    }
    return found;
}

int getEntriesNative(char *buf, int bufSize)
{
    return join_names(buf, bufSize, 0);
}

int getActiveConnsNative(char *buf, int bufSize)
{
    return join_names(buf, bufSize, 'C');
}

void getDialingConnsNative(char *buf, int bufSize)
{
    join_names(buf, bufSize, 'D');
}

int hangUpNative(const char *entry, int timeOut)
{
    conn_t conns[MAX_CONNS];
    int count = 0, kept = 0, i;
    FILE *f = open_state(conns, &count);
    (void)timeOut;
    for (i = 0; i < count; i++)
    {
        if (strcmp(conns[i].name, entry) != 0) conns[kept++] = conns[i];
    }
    close_state(f, conns, kept, kept != count);
    return kept != count ? 1 : 0;
}

int rasDialUPNative(const char *entry, uint32_t *hRasConn, uint32_t *rasDialParams, const char *user, const char *password)
{
    conn_t conns[MAX_CONNS];
    int count = 0, i;
    uint32_t handle = 1;
    FILE *f;
    (void)user;
    (void)password;
    if (phonebook_speed(entry) < 0) return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    f = open_state(conns, &count);
    if (f == NULL || count >= MAX_CONNS)
    {
        close_state(f, conns, count, 0);
        return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    }
    for (i = 0; i < count; i++)
    {
        if (conns[i].handle >= handle) handle = conns[i].handle + 1;
    }
    conns[count].state = 'D';
    conns[count].handle = handle;
    snprintf(conns[count].name, NAME_LEN, "%s", entry);
    close_state(f, conns, count + 1, 1);
    *hRasConn = handle;
    *rasDialParams = handle;
    return 0;
}

void pushConnNative(uint32_t hRasConn, uint32_t *rasDialParams)
{
    (void)hRasConn;
    (void)rasDialParams;
}

/* The first poll of a dialing connection reports authentication, the next one connects it. */
void popConnStateNative(uint32_t hRasConn, uint32_t *rascs, uint32_t *dwError)
{
    conn_t conns[MAX_CONNS];
    int count = 0, i, changed = 0;
    FILE *f = open_state(conns, &count);
    *rascs = NULL_STATE;
    *dwError = 0;
    for (i = 0; i < count; i++)
    {
        if (conns[i].handle != hRasConn) continue;
        if (conns[i].state == 'C')
        {
            *rascs = RASCS_CONNECTED;
        }
        else
        {
            *rascs = RASCS_AUTHENTICATE;
            conns[i].state = 'C';
            changed = 1;
        }
    }
    close_state(f, conns, count, changed);
}

void eraseConnectionNative(uint32_t hRasConn)
{
    (void)hRasConn;
}

long long getConnectionSpeedNative(char *entry)
{
    char buf[10000];
    char *p = buf;
    size_t len = strlen(DELIM);
    getActiveConnsNative(buf, sizeof buf);
    while (p != NULL && *p)
    {
        char *next = strstr(p, DELIM);
        if (next) *next = '\0';
        if (strcmp(p, entry) == 0) return phonebook_speed(entry);
        p = next ? next + len : NULL;
    }
    return 0;
}

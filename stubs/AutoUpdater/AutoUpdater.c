/* Stand-in for the update server's client DLL (the native auto-updater that NotifyForUplader and
 * Uploader import under their own file names). It is not the real client and talks to no server:
 * the update server is the folder named by the environment variable AUTOUPDATER_SERVER, holding
 * <ProjectIdentifier>/<VersionCode>/ for each release, with that release's files either directly
 * (DirectoryIdentifier "") or in one level of subfolder (DirectoryIdentifier = its name).
 * Strings cross as UTF-16; every answer, even an empty one, is a newly malloc'd buffer stored in the
 * caller's pointer, which the caller's marshaller frees. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct { char *name; } release;

static char *project, *version;

static char *convert(const char *to, const char *from, const char *in, size_t inBytes, size_t *outBytes)
{
    size_t size = inBytes * 2 + 4, left = size;
    char *out = calloc(size, 1), *o = out, *i = (char *)in;
    iconv_t cd = iconv_open(to, from);
    iconv(cd, &i, &inBytes, &o, &left);
    iconv_close(cd);
    if (outBytes) *outBytes = size - left;
    return out;
}

static char *to_utf8(const char *utf16, int length)
{
    return convert("UTF-8", "UTF-16LE", utf16, (size_t)length * 2, NULL);
}

static int answer(char **out, int *length, const char *text, int status)
{
    size_t bytes;
    *out = convert("UTF-16LE", "UTF-8", text, strlen(text), &bytes);
    *length = (int)(bytes / 2);
    return status;
}

static char *path(const char *folder, const char *name)
{
    char *joined;
    if (asprintf(&joined, *folder ? "%s/%s" : "%s%s", folder, name) < 0) return NULL;
    return joined;
}

static int dots(const char *name)
{
    return !strcmp(name, ".") || !strcmp(name, "..");
}

/* Compares two versions as the callers do, part by part, a missing part counting as 0. */
static int compare(const char *a, const char *b)
{
    while (*a || *b) {
        long x = atol(a), y = atol(b);
        if (x != y) return (x > y) - (x < y);
        a += strcspn(a, ".");
        b += strcspn(b, ".");
        if (*a) a++;
        if (*b) b++;
    }
    return 0;
}

static int newest_first(const void *a, const void *b)
{
    return compare(((const release *)b)->name, ((const release *)a)->name);
}

/* The project's release folders, newest first; -1 when the server folder or the project is missing. */
static int releases(char **folder, release **list)
{
    const char *server = getenv("AUTOUPDATER_SERVER");
    struct dirent *entry;
    struct stat st;
    int count = 0;
    DIR *dir;
    *list = NULL;
    *folder = NULL;
    if (!server || !project || !(*folder = path(server, project)) || !(dir = opendir(*folder))) return -1;
    while ((entry = readdir(dir))) {
        char *releaseFolder = path(*folder, entry->d_name);
        if (!dots(entry->d_name) && !stat(releaseFolder, &st) && S_ISDIR(st.st_mode)) {
            *list = realloc(*list, (count + 1) * sizeof(release));
            (*list)[count++].name = strdup(entry->d_name);
        }
        free(releaseFolder);
    }
    closedir(dir);
    qsort(*list, count, sizeof(release), newest_first);
    return count;
}

static void free_releases(char *folder, release *list, int count)
{
    for (int r = 0; r < count; r++) free(list[r].name);
    free(list);
    free(folder);
}

static void write_string(FILE *json, const char *name, const char *value)
{
    fprintf(json, "\"%s\":\"", name);
    for (; *value; value++) {
        if (*value == '"' || *value == '\\') fputc('\\', json);
        fputc(*value, json);
    }
    fputc('"', json);
}

/* Opens one entry of an answer's array with its folder and file, after a comma unless it is the first. */
static void start_entry(FILE *json, int first, const char *dir, const char *file)
{
    fputs(first ? "{" : ",{", json);
    write_string(json, "DirectoryIdentifier", dir);
    fputc(',', json);
    write_string(json, "FileIdentifier", file);
}

int SetProjectIdentifier(const char *inString, int inStringLength)
{
    free(project);
    project = to_utf8(inString, inStringLength);
    return 200;
}

int SetProjectVersionCode(const char *inString, int inStringLength)
{
    free(version);
    version = to_utf8(inString, inStringLength);
    return 200;
}

int GetCurrentVersionRequest(char **outVersionCode, int *ioVersionCodeLength)
{
    char *folder;
    release *list;
    int count = releases(&folder, &list);
    int status = answer(outVersionCode, ioVersionCodeLength, count > 0 ? list[0].name : "", count > 0 ? 200 : 404);
    free_releases(folder, list, count);
    return status;
}

/* Writes each file of one release (at its top, or in one subfolder) that no newer release listed. */
static void list_files(FILE *json, const char *top, const char *dir, char ***seen, int *seenCount)
{
    char *folder = *dir ? path(top, dir) : strdup(top);
    DIR *d = opendir(folder);
    struct dirent *entry;
    struct stat st;
    while (d && (entry = readdir(d))) {
        char *file = path(folder, entry->d_name), *key = path(dir, entry->d_name);
        int known = 0;
        for (int s = 0; s < *seenCount; s++) known |= !strcmp((*seen)[s], key);
        if (dots(entry->d_name) || stat(file, &st) || known) {
            free(key);
        } else if (S_ISDIR(st.st_mode)) {
            if (!*dir) list_files(json, top, entry->d_name, seen, seenCount);
            free(key);
        } else {
            *seen = realloc(*seen, (*seenCount + 1) * sizeof(char *));
            (*seen)[(*seenCount)++] = key;
            start_entry(json, *seenCount == 1, dir, entry->d_name);
            fprintf(json, ",\"FileSize\":%lld}", (long long)st.st_size);
        }
        free(file);
    }
    if (d) closedir(d);
    free(folder);
}

int ListUpdatedFileRequest(char **outResponseEntriesJSON, int *ioResponseEntriesJSONLength)
{
    char *folder, *json, **seen = NULL;
    size_t size;
    release *list;
    int count = releases(&folder, &list), seenCount = 0;
    FILE *stream;
    if (count < 0) {
        free_releases(folder, list, count);
        return answer(outResponseEntriesJSON, ioResponseEntriesJSONLength, "", 404);
    }
    stream = open_memstream(&json, &size);
    fputc('[', stream);
    for (int r = 0; r < count && compare(list[r].name, version) > 0; r++) {
        char *releaseFolder = path(folder, list[r].name);
        list_files(stream, releaseFolder, "", &seen, &seenCount);
        free(releaseFolder);
    }
    fputc(']', stream);
    fclose(stream);
    answer(outResponseEntriesJSON, ioResponseEntriesJSONLength, json, 200);
    for (int s = 0; s < seenCount; s++) free(seen[s]);
    free(seen);
    free(json);
    free_releases(folder, list, count);
    return 200;
}

/* Copies the newest release's copy of dir/file to a new temporary file; NULL when no release holds it
 * or the copy fails. */
static char *download(const char *folder, release *list, int count, const char *dir, const char *file)
{
    const char *tmp = getenv("TMPDIR");
    char *name = path(dir, file), *temporary = NULL, buffer[65536];
    int found = 0;
    for (int r = 0; r < count && !found; r++) {
        char *releaseFolder = path(folder, list[r].name), *source = path(releaseFolder, name);
        struct stat st;
        if ((found = !stat(source, &st) && S_ISREG(st.st_mode))) {
            int in = open(source, O_RDONLY), out = -1;
            ssize_t n = -1;
            if (asprintf(&temporary, "%s/AutoUpdater.XXXXXX", tmp && *tmp ? tmp : "/tmp") < 0) temporary = NULL;
            else if ((out = mkstemp(temporary)) >= 0) {
                while ((n = read(in, buffer, sizeof buffer)) > 0 && write(out, buffer, n) == n) {}
                close(out);
            }
            close(in);
            if (n != 0 && temporary) {
                if (out >= 0) unlink(temporary);
                free(temporary);
                temporary = NULL;
            }
        }
        free(source);
        free(releaseFolder);
    }
    free(name);
    return temporary;
}

/* Reads a JSON string whose opening quote is behind *p, and moves *p past its closing quote. */
static char *read_string(const char **p)
{
    char *value = malloc(strlen(*p) + 1), *v = value;
    while (**p && **p != '"') {
        if (**p == '\\' && (*p)[1]) (*p)++;
        *v++ = *(*p)++;
    }
    *v = 0;
    if (**p) (*p)++;
    return value;
}

int DownloadUpdatedFileRequest(const char *inRequestEntriesJSON, int inRequestEntriesJSONLength,
                               char **outResponseEntriesJSON, int *ioResponseEntriesJSONLength)
{
    char *request = to_utf8(inRequestEntriesJSON, inRequestEntriesJSONLength), *folder, *json;
    char *key = NULL, *dir = strdup(""), *file = strdup("");
    const char *p = request;
    size_t size;
    release *list;
    int count = releases(&folder, &list), entries = 0;
    FILE *stream = open_memstream(&json, &size);
    fputc('[', stream);
    while (*p) {
        char *value = NULL;
        if (*p == '"') {
            p++;
            value = read_string(&p);
            while (isspace((unsigned char)*p)) p++;
            if (*p == ':') { free(key); key = value; value = NULL; }
        } else if (!strncmp(p, "null", 4)) {
            value = strdup("");
            p += 4;
        } else if (*p++ == '}') {
            char *temporary = download(folder, list, count, dir, file);
            start_entry(stream, !entries++, dir, file);
            if (temporary) {
                fputc(',', stream);
                write_string(stream, "TemporaryFile", temporary);
            }
            fprintf(stream, ",\"StatusCode\":%d}", temporary ? 200 : 404);
            free(temporary);
            dir[0] = file[0] = 0;
        }
        if (value && key && !strcmp(key, "DirectoryIdentifier")) { free(dir); dir = value; }
        else if (value && key && !strcmp(key, "FileIdentifier")) { free(file); file = value; }
        else free(value);
    }
    fputc(']', stream);
    fclose(stream);
    answer(outResponseEntriesJSON, ioResponseEntriesJSONLength, json, 200);
    free(json);
    free(key);
    free(dir);
    free(file);
    free(request);
    free_releases(folder, list, count);
    return 200;
}

/*
 * STAND-IN for brltrn.dll, the native braille translation library of a commercial product that
 * can't be had here. It exports only the three functions that MelleZo's DuxburyLib calls. A
 * translation table is a plain text file, a line per mapping of two hex code units ("41 61"); a
 * line that doesn't read so is skipped. A unit without a line passes unchanged.
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

typedef struct {
    uint16_t map[65536];
} table_t;

/* The paths come as 0-terminated UTF-16; the table paths are ASCII. */
static void narrow(const uint16_t *wide, char *out, size_t size)
{
    size_t i = 0;
    for (; wide && wide[i] && i + 1 < size; i++)
        out[i] = (char)wide[i];
    out[i] = 0;
}

uint16_t BRLTRN_CreateW(const uint16_t *translationTable, const uint16_t *scanningTable,
                        void **handle, const uint16_t *licenseFile, const uint16_t *chiTab)
{
    char path[4096];
    char line[256];
    unsigned int from, to;
    FILE *f;
    table_t *table;

    (void)scanningTable; (void)licenseFile; (void)chiTab;
    narrow(translationTable, path, sizeof path);
    f = fopen(path, "r");
    if (!f)
        return 1;

    table = malloc(sizeof(table_t));
    for (from = 0; from < 65536; from++)
        table->map[from] = (uint16_t)from;
    while (fgets(line, sizeof line, f))
        if (sscanf(line, "%x %x", &from, &to) == 2 && from < 65536)
            table->map[from] = (uint16_t)to;
    fclose(f);

    *handle = table;
    return 0;
}

uint16_t BRLTRN_TranslateString(void *handle, const uint16_t *input, uint16_t *output,
                                uint16_t outputSize, uint16_t inputCursorPos, uint16_t *count)
{
    table_t *table = handle;
    uint16_t n = 0;

    (void)inputCursorPos;
    if (!table)
        return 1;
    for (; input[n]; n++) {
        if (n + 1 >= outputSize)
            return 2;
        output[n] = table->map[input[n]];
    }
    output[n] = 0;
    *count = n;
    return 0;
}

uint16_t BRLTRN_Destroy(void *handle)
{
    free(handle);
    return 0;
}

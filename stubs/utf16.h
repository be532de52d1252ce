/* Stand-in helper shared by the Windows stand-ins in stubs/: converts the UTF-16 text that
   Windows APIs and the reporting tool's manifest use into UTF-8 for Linux calls. */
#ifndef STUBS_UTF16_H
#define STUBS_UTF16_H

#include <stdint.h>
#include <stdlib.h>

/* Converts count UTF-16 units (or up to the terminating 0 when count is -1) into a new
   malloc'd UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *text, long count)
{
    if (count < 0)
        for (count = 0; text[count] != 0; count++)
            ;
    char *out = malloc(count * 3 + 1), *p = out;
    for (long i = 0; i < count; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < count && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | c >> 6);
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | c >> 12);
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | c >> 18);
            *p++ = (char)(0x80 | (c >> 12 & 0x3F));
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

#endif

/*
 * Stand-in for the three Win32 profile calls of KERNEL32.DLL that CINIFile imports
 * (GetPrivateProfileStringW, GetPrivateProfileSectionW, WritePrivateProfileStringW), for Mono off
 * Windows: EZTerm.exe.config maps KERNEL32.DLL to this library. Strings are UTF-16; the file is
 * read and written one byte a character (Latin-1). Section and key names match without regard to
 * case. A file name such as \EZServerCE\EZTerm\EZTerm.ini starts at the root of the current drive,
 * which here is the working directory.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

typedef struct
{
	const char *text;   /* the line, trimmed */
	size_t len;
	size_t start, next; /* where the line starts, and where the next one does */
} line_t;

static char *narrow(const wchar16 *w)
{
	size_t n = 0, i;
	char *s;
	if (!w)
		return NULL;
	while (w[n])
		n++;
	s = malloc(n + 1);
	for (i = 0; i < n; i++)
		s[i] = w[i] < 256 ? (char)w[i] : '?';
	s[n] = 0;
	return s;
}

/* The file's path here: backslashes become slashes, and the leading one the working directory. */
static char *path_of(const wchar16 *file)
{
	char *p = narrow(file), *c;
	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	if (p[0] == '/')
		memmove(p, p + 1, strlen(p));
	return p;
}

/* The whole file, NUL-terminated, or an empty text when there is none. */
static char *load(const char *path, size_t *len)
{
	FILE *f = fopen(path, "rb");
	char *t;
	long n = 0;
	if (f && fseek(f, 0, SEEK_END) == 0)
		n = ftell(f);
	t = malloc(n > 0 ? n + 1 : 1);
	if (f)
	{
		rewind(f);
		n = n > 0 ? (long)fread(t, 1, n, f) : 0;
		fclose(f);
	}
	t[n > 0 ? n : 0] = 0;
	*len = n > 0 ? n : 0;
	return t;
}

static void trim(const char **s, size_t *n)
{
	while (*n && (**s == ' ' || **s == '\t'))
		(*s)++, (*n)--;
	while (*n && ((*s)[*n - 1] == ' ' || (*s)[*n - 1] == '\t' || (*s)[*n - 1] == '\r'))
		(*n)--;
}

static int read_line(const char *t, size_t len, size_t *off, line_t *l)
{
	size_t e = *off;
	if (*off >= len)
		return 0;
	while (e < len && t[e] != '\n')
		e++;
	l->start = *off;
	l->next = e < len ? e + 1 : e;
	l->text = t + *off;
	l->len = e - *off;
	trim(&l->text, &l->len);
	*off = l->next;
	return 1;
}

/* A section header gives its name; other lines return NULL. */
static const char *section_of(const line_t *l, size_t *n)
{
	if (l->len < 2 || l->text[0] != '[' || l->text[l->len - 1] != ']')
		return NULL;
	*n = l->len - 2;
	return l->text + 1;
}

static int same(const char *a, size_t n, const char *b)
{
	return b && strlen(b) == n && strncasecmp(a, b, n) == 0;
}

/* Splits key=value; a comment or blank line gives 0. */
static int key_of(const line_t *l, const char **key, size_t *kn, const char **val, size_t *vn)
{
	const char *eq;
	if (l->len == 0 || l->text[0] == ';')
		return 0;
	eq = memchr(l->text, '=', l->len);
	*key = l->text;
	*kn = eq ? (size_t)(eq - l->text) : l->len;
	*val = eq ? eq + 1 : l->text + l->len;
	*vn = eq ? l->len - (*kn + 1) : 0;
	trim(key, kn);
	trim(val, vn);
	return 1;
}

/* Adds one NUL-terminated string to a list that a second NUL ends, as Win32 fills it; once the
   buffer is full the list is cut there and its length is size - 2. */
static void list_add(wchar16 *buf, int size, int *pos, int *full, const char *s, size_t n)
{
	size_t i;
	if (*full)
		return;
	for (i = 0; i < n && *pos < size - 2; i++)
		buf[(*pos)++] = (unsigned char)s[i];
	if (i < n)
		*full = 1;
	else
		buf[(*pos)++] = 0;
}

static int list_end(wchar16 *buf, int size, int pos, int full)
{
	if (size < 2)
		return 0;
	if (full)
	{
		buf[size - 2] = buf[size - 1] = 0;
		return size - 2;
	}
	buf[pos] = 0;
	return pos;
}

static int copy_out(wchar16 *buf, int size, const char *s, size_t n)
{
	int i;
	if (size < 1)
		return 0;
	for (i = 0; (size_t)i < n && i < size - 1; i++)
		buf[i] = (unsigned char)s[i];
	buf[i] = 0;
	return i;
}

/* A key's value; with no key, the section's key names; with no section, all section names. */
int GetPrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *def,
	wchar16 *buf, int size, const wchar16 *file)
{
	char *path = path_of(file), *a = narrow(app), *k = narrow(key), *d = narrow(def);
	size_t len, off = 0, n, kn, vn;
	char *t = load(path, &len);
	const char *name, *kk, *v, *found = NULL;
	int in = 0, pos = 0, full = 0, r;
	line_t l;
	while (!found && read_line(t, len, &off, &l))
	{
		if ((name = section_of(&l, &n)))
		{
			in = same(name, n, a);
			if (!a)
				list_add(buf, size, &pos, &full, name, n);
		}
		else if (in && key_of(&l, &kk, &kn, &v, &vn))
		{
			if (!k)
				list_add(buf, size, &pos, &full, kk, kn);
			else if (same(kk, kn, k))
				found = v;
		}
	}
	if (!a || !k)
		r = list_end(buf, size, pos, full);
	else if (found)
		r = copy_out(buf, size, found, vn);
	else
	{
		kk = d ? d : "";
		n = strlen(kk);
		trim(&kk, &n);
		r = copy_out(buf, size, kk, n);
	}
	free(path), free(a), free(k), free(d), free(t);
	return r;
}

/* The section's lines, each NUL-terminated. */
int GetPrivateProfileSectionW(const wchar16 *app, wchar16 *buf, int size, const wchar16 *file)
{
	char *path = path_of(file), *a = narrow(app);
	size_t len, off = 0, n;
	char *t = load(path, &len);
	int in = 0, pos = 0, full = 0, r;
	line_t l;
	while (read_line(t, len, &off, &l))
	{
		const char *name = section_of(&l, &n);
		if (name)
			in = same(name, n, a);
		else if (in && l.len > 0 && l.text[0] != ';')
			list_add(buf, size, &pos, &full, l.text, l.len);
	}
	r = list_end(buf, size, pos, full);
	free(path), free(a), free(t);
	return r;
}

/* Replaces the key's line, or adds the key at the end of its section, or the section at the end
   of the file; the other lines stay as they are. */
int WritePrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *value,
	const wchar16 *file)
{
	char *path, *a, *k, *v, *t;
	const char *name, *kk, *vv, *nl;
	size_t len, off = 0, n, kn, vn, cut = 0, resume = 0;
	int in = 0, seen = 0, found = 0, ok;
	line_t l;
	FILE *f;
	if (!app || !key || !value)
		return 0;
	path = path_of(file), a = narrow(app), k = narrow(key), v = narrow(value);
	t = load(path, &len);
	nl = strchr(t, '\r') ? "\r\n" : "\n";
	while (!found && read_line(t, len, &off, &l))
	{
		if ((name = section_of(&l, &n)))
			seen |= in = same(name, n, a);
		if (in && !name && key_of(&l, &kk, &kn, &vv, &vn) && same(kk, kn, k))
			found = 1, cut = l.start, resume = l.next;
		else if (in && l.len > 0)
			cut = resume = l.next;
	}
	if (!seen)
		cut = resume = len;
	f = fopen(path, "wb");
	if (!f)
	{
		free(path), free(a), free(k), free(v), free(t);
		return 0;
	}
	fwrite(t, 1, cut, f);
	if (cut > 0 && t[cut - 1] != '\n')
		fputs(nl, f);
	if (!seen)
		fprintf(f, "[%s]%s", a, nl);
	fprintf(f, "%s=%s%s", k, v, nl);
	fwrite(t + resume, 1, len - resume, f);
	ok = fclose(f) == 0;
	free(path), free(a), free(k), free(v), free(t);
	return ok;
}

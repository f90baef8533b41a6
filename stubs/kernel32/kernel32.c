/* Stand-in for Windows' kernel32 INI functions (GetPrivateProfileString, GetPrivateProfileInt and
   WritePrivateProfileString), which FenneNix.IniFile calls through DllImport("kernel32"). Built as
   libkernel32.so beside NorriLinNET.dll, where Mono finds it. The file is Latin-1, as the ANSI
   functions read it on a Western Windows; Mono hands the strings over as UTF-8. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    long nValue, nValueLen;     /* the key's trimmed value */
    long nLine, nLineEnd;       /* the key's line, without its line end */
    long nSectionEnd;           /* just past the section's last non-blank line */
    int bSection, bKey;
} IniPos;

static char *ReadWholeFile(const char *sPath, long *pnLen)
{
    FILE *f = fopen(sPath, "rb");
    char *sData;

    if (f == NULL)
        return NULL;
    fseek(f, 0, SEEK_END);
    *pnLen = ftell(f);
    fseek(f, 0, SEEK_SET);
    sData = malloc(*pnLen + 1);
    *pnLen = (long)fread(sData, 1, *pnLen, f);
    sData[*pnLen] = 0;
    fclose(f);
    return sData;
}

static char *Utf8ToLatin1(const char *sText)
{
    const unsigned char *u = (const unsigned char *)sText;
    char *sOut = malloc(strlen(sText) + 1), *p = sOut;

    while (*u)
    {
        if (*u < 0x80)
            *p++ = (char)*u++;
        else
        {
            unsigned nChar = ((u[0] & 0x1F) << 6) | (u[1] & 0x3F);
            *p++ = ((u[0] & 0xE0) == 0xC0 && nChar < 0x100) ? (char)nChar : '?';
            for (u++; (*u & 0xC0) == 0x80; u++)
                ;
        }
    }
    *p = 0;
    return sOut;
}

static void Trim(const char *sData, long *pnStart, long *pnEnd)
{
    while (*pnStart < *pnEnd && (sData[*pnStart] == ' ' || sData[*pnStart] == '\t'))
        (*pnStart)++;
    while (*pnEnd > *pnStart && strchr(" \t\r", sData[*pnEnd - 1]) != NULL)
        (*pnEnd)--;
}

static int SameName(const char *sData, long nStart, long nEnd, const char *sName)
{
    return (long)strlen(sName) == nEnd - nStart && strncasecmp(sData + nStart, sName, nEnd - nStart) == 0;
}

/* Finds the section and key (Latin-1 names) in the file's text. */
static void FindKey(const char *sData, long nLen, const char *sSection, const char *sKey, IniPos *pPos)
{
    long nLine = 0, nEnd, nStart, nStop, nEqual;
    int bInSection = 0;

    memset(pPos, 0, sizeof(*pPos));
    for (; nLine < nLen; nLine = nEnd + 1)
    {
        const char *pNewLine = memchr(sData + nLine, '\n', nLen - nLine);
        nEnd = (pNewLine != NULL) ? pNewLine - sData : nLen;
        nStart = nLine;
        nStop = nEnd;
        Trim(sData, &nStart, &nStop);
        if (nStart == nStop)
            continue;
        if (sData[nStart] == '[')
        {
            const char *pClose = memchr(sData + nStart, ']', nStop - nStart);
            if (bInSection)
                return;
            nStart++;
            nStop = (pClose != NULL) ? pClose - sData : nStop;
            Trim(sData, &nStart, &nStop);
            bInSection = pPos->bSection = SameName(sData, nStart, nStop, sSection);
        }
        else if (bInSection)
        {
            const char *pEqual = memchr(sData + nStart, '=', nStop - nStart);
            if (pEqual != NULL && !pPos->bKey)
            {
                nEqual = pEqual - sData;
                Trim(sData, &nStart, &nEqual);
                if (SameName(sData, nStart, nEqual, sKey))
                {
                    pPos->bKey = 1;
                    pPos->nValue = pEqual - sData + 1;
                    Trim(sData, &pPos->nValue, &nStop);
                    pPos->nValueLen = nStop - pPos->nValue;
                    pPos->nLine = nLine;
                    pPos->nLineEnd = (nEnd > nLine && sData[nEnd - 1] == '\r') ? nEnd - 1 : nEnd;
                }
            }
        }
        if (bInSection)
            pPos->nSectionEnd = (nEnd < nLen) ? nEnd + 1 : nEnd;
    }
}

/* The key's value (Latin-1, malloc'd), or NULL when the file, section or key is missing. */
static char *GetValue(const char *sSection, const char *sKey, const char *sFilePath)
{
    long nLen = 0;
    char *sData = ReadWholeFile(sFilePath, &nLen), *sSectionL1, *sKeyL1, *sValue = NULL;
    IniPos pos;

    if (sData == NULL)
        return NULL;
    sSectionL1 = Utf8ToLatin1(sSection);
    sKeyL1 = Utf8ToLatin1(sKey);
    FindKey(sData, nLen, sSectionL1, sKeyL1, &pos);
    if (pos.bKey)
    {
        sValue = malloc(pos.nValueLen + 1);
        memcpy(sValue, sData + pos.nValue, pos.nValueLen);
        sValue[pos.nValueLen] = 0;
    }
    free(sSectionL1);
    free(sKeyL1);
    free(sData);
    return sValue;
}

int GetPrivateProfileString(const char *sSection, const char *sKey, const char *sDefault,
                            char *sReturned, int nSize, const char *sFilePath)
{
    char *sValue = GetValue(sSection, sKey, sFilePath), *p = sReturned;
    int nCount = 0;

    if (nSize <= 0)
    {
        free(sValue);
        return 0;
    }
    if (sValue != NULL)
    {
        for (; sValue[nCount] != 0 && nCount < nSize - 1; nCount++)
        {
            unsigned char c = (unsigned char)sValue[nCount];
            if (c < 0x80)
                *p++ = (char)c;
            else
            {
                *p++ = (char)(0xC0 | (c >> 6));
                *p++ = (char)(0x80 | (c & 0x3F));
            }
        }
        *p = 0;
        free(sValue);
        return nCount;
    }
    for (; sDefault != NULL && sDefault[nCount] != 0 && nCount < nSize - 1; nCount++)
        *p++ = sDefault[nCount];
    *p = 0;
    return nCount;
}

int GetPrivateProfileInt(const char *sSection, const char *sKey, int nDefault, const char *sFilePath)
{
    char *sValue = GetValue(sSection, sKey, sFilePath), *sEnd;
    int nValue = nDefault;

    if (sValue != NULL)
    {
        long nRead = strtol(sValue, &sEnd, 10);
        if (sEnd != sValue)
            nValue = (int)nRead;
        free(sValue);
    }
    return nValue;
}

long WritePrivateProfileString(const char *sSection, const char *sKey, const char *sValue, const char *sFilePath)
{
    long nLen = 0, nCut, nResume;
    char *sData = ReadWholeFile(sFilePath, &nLen);
    char *sSectionL1 = Utf8ToLatin1(sSection), *sKeyL1 = Utf8ToLatin1(sKey), *sValueL1 = Utf8ToLatin1(sValue);
    const char *sBreak;
    FILE *f;
    IniPos pos;

    if (sData == NULL)
        sData = calloc(1, 1);
    FindKey(sData, nLen, sSectionL1, sKeyL1, &pos);
    sBreak = (nLen > 0 && sData[nLen - 1] != '\n') ? "\r\n" : "";
    nCut = pos.bKey ? pos.nLine : (pos.bSection ? pos.nSectionEnd : nLen);
    nResume = pos.bKey ? pos.nLineEnd : nCut;
    f = fopen(sFilePath, "wb");
    if (f != NULL)
    {
        fwrite(sData, 1, nCut, f);
        if (!pos.bSection)
            fprintf(f, "%s[%s]\r\n", sBreak, sSectionL1);
        else if (!pos.bKey && nCut == nLen)
            fputs(sBreak, f);
        fprintf(f, pos.bKey ? "%s=%s" : "%s=%s\r\n", sKeyL1, sValueL1);
        fwrite(sData + nResume, 1, nLen - nResume, f);
        fclose(f);
    }
    free(sData);
    free(sSectionL1);
    free(sKeyL1);
    free(sValueL1);
    return f != NULL;
}

/* Stand-in for the Windows open-file dialog (comdlg32.dll GetOpenFileName), loaded in its place here: the "user"
   picks the file that the environment variable COMDLG32_FILE names. Unset or empty, or a file that doesn't exist
   while OFN_FILEMUSTEXIST is asked, is a cancel; a name longer than the buffer fails, as the dialog does. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct
{
    uint32_t lStructSize; void *hwndOwner, *hInstance; const char *lpstrFilter; char *lpstrCustomFilter;
    uint32_t nMaxCustFilter, nFilterIndex; char *lpstrFile; uint32_t nMaxFile; char *lpstrFileTitle; uint32_t nMaxFileTitle;
    const char *lpstrInitialDir, *lpstrTitle; uint32_t Flags; uint16_t nFileOffset, nFileExtension;
    const char *lpstrDefExt; void *lCustData, *lpfnHook; const char *lpTemplateName; void *pvReserved;
    uint32_t dwReserved, FlagsEx;
} OPENFILENAMEA;

#define OFN_FILEMUSTEXIST 0x1000

int GetOpenFileName(OPENFILENAMEA *ofn)
{
    const char *answer = getenv("COMDLG32_FILE");
    if (answer == NULL || *answer == 0) return 0;
    if ((ofn->Flags & OFN_FILEMUSTEXIST) && access(answer, F_OK) != 0) return 0;
    size_t n = strlen(answer);
    if (ofn->lpstrFile == NULL || n + 1 > ofn->nMaxFile) return 0;
    memcpy(ofn->lpstrFile, answer, n + 1);
    return 1;
}

/* Stands in for the Windows user32 system-menu calls under Mono on Linux.
   X11 has no system menu: the calls are accepted and answer success. */

void *GetSystemMenu(void *hWnd, int bRevert)
{
    return (void *)1;
}

int AppendMenu(void *hMenu, int uFlags, void *uIDNewItem, const char *lpNewItem)
{
    return 1;
}

int InsertMenu(void *hMenu, int uPosition, int uFlags, void *uIDNewItem, const char *lpNewItem)
{
    return 1;
}

int SetMenuItemBitmaps(void *hMenu, int uPosition, int uFlags, void *hBitmapUnchecked, void *hBitmapChecked)
{
    return 1;
}

/* Stand-in for the navigator program, the product's main program, built as "InstantNavigator for OneNote.exe":
   it says that it runs, with its arguments, and stays until it is ended, as the real one stays until its tray icon's Exit. */
#include <stdio.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    printf("navigator stand-in runs");
    for (int i = 1; i < argc; i++)
        printf(" %s", argv[i]);
    printf("\n");
    fflush(stdout);
    for (;;)
        pause();
}

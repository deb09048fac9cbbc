// Stand-in for OneNote 2007, the host that loads the add-in: it creates AddInSample, holds it as IOneNoteAddIn
// and clicks the toolbar button once for each page id on its command line, printing what each click returns.
using System;
using InstantNavigator_for_OneNote___Tool_Button;

namespace OneNote
{
    class Program
    {
        static void Main(string[] args)
        {
            IOneNoteAddIn addIn = new AddInSample();
            foreach (string pageId in args)
            {
                Console.WriteLine(addIn.OnClick(pageId));
            }
        }
    }
}

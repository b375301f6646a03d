/*
 * Implements the shell with a main-font setup method that does nothing.
 */
namespace DorriRio;

public class Shell2ViewModel : IShell
{

   public void SetupMainFont()
    {
       
    }
    }

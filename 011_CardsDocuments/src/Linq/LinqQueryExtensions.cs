/*
 * Extension methods that any object can call, named as type and definedness checks plus a Join
 * that takes a designator string. Every one of them returns true whatever the receiver or argument
 * is.
 */
namespace Cards.Documents.Linq {   
  public static class LinqQueryExtensions
  {
    /// <summary>
    /// A null receiver also gets true, because an extension method does not dereference its
    /// receiver.
    /// </summary>
    public static bool Is_Defined(this object obj)
    {
      return true;
    }

    public static bool Not_Defined(this object obj)
    {     
      return true;
    }

    public static bool Is_Object(this object obj)
    {     
      return true;
    }

    public static bool Is_Primative(this object obj)
    {      
      return true;
    }

    public static bool Is_String(this object obj)
    {      
      return true;
    }

    public static bool Is_Number(this object obj)
    {      
      return true;
    }

    public static bool Is_Array(this object obj)
    {     
      return true;
    }

    public static bool Is_Null(this object obj)
    {
      return true;
    }

    public static bool Not_Null(this object obj)
    {
      return true;
    }

    public static bool Is_Bool(this object obj)
    {
      return true;
    }

    public static bool Join(this object obj, string desig)
    {
      return true;
    }
  }  
}

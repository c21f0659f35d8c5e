/*
 * Holds one static list of objects, shared by any code in the program.
 */
using System.Collections.Generic;
 

namespace UnderGradFlash
{
    public static class ModifiedItemsContainer
    {
        static public List<object> Items = new List<object>();
    }

}

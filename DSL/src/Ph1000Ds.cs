/*
 * Reads, adds and clears Ph1000Model rows through PMEntity; each static method opens and disposes
 * its own context, so calls share no state.
 */
using Infrastructure.Models;

namespace DSL
{
    using System.Collections.Generic;
    using System.Linq;
    using Model;

    public class Ph1000Ds
    {


        public static List<Ph1000Model> Retrieve()
        {
            using (PMEntity ent = new PMEntity())
            {
                // ToList runs the query before the context is disposed, so the returned list stays
                // usable.
                return ent.Ph1000Ms.ToList();
            }
        }
        public static void Create(Ph1000Model model)
        {
            using (PMEntity ent = new PMEntity())
            {
                ent.Ph1000Ms.Add(model);
                ent.SaveChanges();
            }
        }
        public static void Delete()
        {
            using (PMEntity ent = new PMEntity())
            {
                ent.Ph1000Ms.RemoveRange(ent.Ph1000Ms);
                ent.SaveChanges();
            }
        }

    }
}

/*
 * Reads, adds and wipes Pv2000ProM records, each call in a short-lived PMEntity context with no
 * state carried between calls.
 */
using Model;
using Infrastructure.Models;

namespace DSL
{
    using System.Collections.Generic;
    using System.Linq;
    

    public class Pv2000ProDs
    {


        public static List<Pv2000ProM> Retrieve()
        {
            using (PMEntity ent = new PMEntity())
            {
                return ent.Pv2000ProMs.ToList();
            }
        }
        public static void Create(Pv2000ProM model)
        {
            using (PMEntity ent = new PMEntity())
            {
                ent.Pv2000ProMs.Add(model);
                ent.SaveChanges();
            }
        }
        public static void Delete()
        {
            using (PMEntity ent = new PMEntity())
            {
                // Passing the set itself loads every row, marks each for removal and deletes them
                // all in one SaveChanges; an empty table saves nothing.
                ent.Pv2000ProMs.RemoveRange(ent.Pv2000ProMs);
                ent.SaveChanges();
            }
        }

    }
}

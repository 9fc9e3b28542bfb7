/*
 * Keeps Rs485ModelForParal records in PMEntity: Retrieve lists them, Create saves one, and Delete
 * empties the table, each inside its own disposed context.
 */
using Infrastructure.Models;

namespace DSL
{
    using System.Linq;
    using Model;
    using System.Collections.Generic;

    public static class Rs485DataServer
    {
        public static List<Rs485ModelForParal> Retrieve()
        {
            using (PMEntity ent = new PMEntity())
            {
                // The list is built before disposal so callers can read it after the context
                // closes.
                return ent.Rs485Models.ToList();
            }
        }
        public static void Create(Rs485ModelForParal modelForParal)
        {
            using (PMEntity ent = new PMEntity())
            {
                ent.Rs485Models.Add(modelForParal);
                // Nothing persists until SaveChanges commits the added record.
                ent.SaveChanges();
            }
        }
        public static void Delete()
        {
            using (PMEntity ent = new PMEntity())
            {
                ent.Rs485Models.RemoveRange(ent.Rs485Models);
                ent.SaveChanges();
            }
        }

    }
}

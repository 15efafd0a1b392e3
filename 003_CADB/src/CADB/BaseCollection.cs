/*
 * Keeps a process-wide registry of open bases in a static list of items holding type, name, host
 * index and instance. BaseOpen opens a host base from the part of a path before the first comma
 * and registers it with BaseAdd. AllEmbeddedOpen then registers its embedded bases recursively
 * under comma-joined names that share the host's index, and finally the full path is looked up
 * with BaseFind. BaseDelete and BaseClose empty an item's instance, and BaseAdd reuses such
 * emptied slots, so the indexes of live items stay stable.
 */
using System;
using System.Collections;

namespace Rendario.Chess.CADB
{
    // ==============================================================
    // =================    BaseCollection  =========================
    // ==============================================================

    public class BaseCollection
    {
        private static ArrayList baselist;

        static BaseCollection()
        {
            baselist = new ArrayList();
        }

        private BaseCollection()
        {
        }

        /// <summary>
        /// Only base type 0 exists, so callers reject any type of 1 or more.
        /// </summary>
        public static int NBaseTypes { get { return 1; } }

        /// <summary>
        /// Fills the first item whose instance is null, else appends; e.g. with items [A, empty, B]
        /// the new base lands at index 1 and 1 is returned. A negative HostIndex makes the item its
        /// own host, which is how BaseOpen registers a top-level base.
        /// </summary>
        public static int BaseAdd(int BaseType, string BaseName, Base BaseInstance, int HostIndex)
        {
            bool freeSlotFound = false;
            int index = 0;

            for (; index < baselist.Count; index++)
            {
                BaseCollectionItem existing = baselist[index] as BaseCollectionItem;
                if (existing.BaseInstance == null)
                {
                    freeSlotFound = true;
                    break;
                }
            }

            BaseCollectionItem item = new BaseCollectionItem();
            if (freeSlotFound)
                baselist[index] = item;
            else
            {
                baselist.Add(item);
                index = baselist.Count - 1;
            }

            item.BaseType = BaseType;
            item.BaseName = BaseName;
            item.BaseInstance = BaseInstance;
            if (HostIndex < 0)
                item.HostIndex = index;
            else
                item.HostIndex = HostIndex;

            return index;
        }

        /// <summary>
        /// Returns the first live item with equal type and an exact, case-sensitive name match.
        /// Emptied slots keep their old name and type, so the null check keeps them from matching.
        /// </summary>
        public static Base BaseFind(int BaseType, string BaseName)
        {
            foreach (BaseCollectionItem item in baselist)
            {
                if (item.BaseType == BaseType && item.BaseName == BaseName && item.BaseInstance != null)
                    return item.BaseInstance;
            }

            return null;
        }

        /// <summary>
        /// Throws when the instance is null or not registered.
        /// </summary>
        public static int BaseHostIndex(Base baseInstance)
        {
            foreach (BaseCollectionItem item in baselist)
            {
                if (item.BaseInstance == baseInstance && baseInstance != null)
                    return item.HostIndex;
            }

            throw (new Exception("BASE_DeleteNotRegisteredBase"));
        }

        /// <summary>
        /// Only the instance reference is cleared, leaving the slot for reuse by BaseAdd; the base
        /// object itself is not touched here.
        /// </summary>
        public static void BaseDelete(Base baseInstance)
        {
            foreach (BaseCollectionItem item in baselist)
            {
                if (item.BaseInstance == baseInstance && baseInstance != null)
                {
                    item.BaseInstance = null;
                    return;
                }
            }

            throw (new Exception("BASE_DeleteNotRegisteredBase"));
        }

        public static void BaseStop()
        {
        }

        public static void BaseClose(Base baseInstance)
        {
            BaseDelete(baseInstance);
        }

        /// <summary>
        /// For "games,openings" the host "games" is opened and registered, and its embedded bases
        /// are registered as "games,...". The lookup of the full path must then hit one of them or
        /// an exception is raised. A base that reports it is not opened yields null, and nothing is
        /// registered.
        /// </summary>
        public static Base BaseOpen(int baseType, string PathName)
        {
            if (baseType >= NBaseTypes)
                throw (new Exception("BASE_UnsupportedBaseType"));

            if (PathName == "")
                throw (new Exception("BASE_InvalidBaseName"));

            // Already registered paths are returned without opening anything again.
            Base result = BaseFind(baseType, PathName);
            if (result != null)
                return result;

            // the host base name ends at the first comma
            int separator = PathName.IndexOf(',');
            if (separator < 0)
                separator = PathName.Length;

            string hostName = PathName.Substring(0, separator);

            switch (baseType)
            {
                case 0:
                    result = new ChessDataProBase(null, hostName);
                    break;
            }

            if (result.Opened)
            {
                AllEmbeddedOpen(baseType, hostName, result, BaseAdd(baseType, hostName, result, -1));

                result = BaseFind(baseType, PathName);
                if (result == null)
                    throw (new Exception("BASE_OpenedBaseIsNotRegistered"));
            }
            else
                result = null;

            return result;
        }

        /// <summary>
        /// Walks embedded bases depth first. Every level gets the caller's HostIndex, so all bases
        /// nested under one host point back to that host's slot, and names grow by one comma
        /// segment per level.
        /// </summary>
        public static void AllEmbeddedOpen(int baseType, string PathName, Base baseInst, int HostIndex)
        {
            for (int i = 0; i < baseInst.NEmbeddedBases(); i++)
            {
                string name = baseInst.EmbeddedBaseName(i);
                Base embedded = baseInst.EBOpen(name);

                name = PathName + "," + name;
                BaseAdd(baseType, name, embedded, HostIndex);
                AllEmbeddedOpen(baseType, name, embedded, HostIndex);
            }
        }

        class BaseCollectionItem
        {
            public int BaseType;
            public string BaseName;
            public int HostIndex;
            public Base BaseInstance;
        }
    }
}

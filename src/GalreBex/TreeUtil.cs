using System;
using System.Collections.Generic;
using System.Linq;
using static GalreBex.Logger;

namespace GalreBex
{
    /// <summary>
    /// Utility class for maneuvering the trees of objects in the database.
    /// </summary>
    public static class TreeUtil
    {
        /// <summary>
        /// Get all nodes of type TFind from a tree starting at the rootNode
        /// </summary>
        /// <typeparam name="TFind">Type of nodes to find.</typeparam>
        /// <param name="rootNode">Start from this node</param>
        /// <returns>Enumerable of discovered nodes.</returns>
        public static IEnumerable<TFind> GetTreeNodesFromRoot<TFind>(DBObject rootNode)
        {
            // A fresh visited set per call lets shared or cyclic children be reported once without
            // looping forever.
            return FindSubNodes<TFind>(rootNode, new HashSet<DBObject>());
        }

        /// <summary>
        /// Find all sub-nodes of type TFind from root. This is a pretty standard recursive DFS, marking nodes as discovered when visited and recursing into their subnodes.
        /// </summary>
        /// <typeparam name="TFind">Type of nodes to find.</typeparam>
        /// <param name="rootNode">Node to start search on.</param>
        /// <param name="visited">Set of nodes visited.</param>
        /// <returns>Enumerable of discovered nodes.</returns>
        private static IEnumerable<TFind> FindSubNodes<TFind>(DBObject rootNode, HashSet<DBObject> visited)
        {
            // Add returns false for a node already seen, which stops both duplicates and cycles.
            if (visited.Add(rootNode)) // Add the node to visited, if this node wasn't previously visited
            {
                if (rootNode is TFind found)  // Node is of type TFind, yield found object
                {
                    yield return found;
                }

                foreach (var subNode in rootNode.GetChildren()) // Get all unvisited children
                {
                    if (subNode != null)
                    {
                        foreach (var subFound in FindSubNodes<TFind>(subNode, visited))
                        {
                            yield return subFound;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get all nodes of type TFind from a tree starting at the rootNodes, ending at the nearest node of instance TLevel 
        /// </summary>
        /// <typeparam name="TFind">Type of nodes to find.</typeparam>
        /// <typeparam name="TLevel">Type of nodes that start a new level.</typeparam>
        /// <param name="rootObjects">Nodes to start the search on.</param>
        /// <param name="depthLimit">Number of levels to search.</param>
        /// <returns>List of discovered nodes.</returns>
        public static List<TFind> GetPriorityList<TFind, TLevel>(IEnumerable<DBObject> rootObjects, int depthLimit) where TFind : DBObject where TLevel : DBObject
        {
            int currentDepth = 0;
            List<TFind> foundNodes = new();
            HashSet<DBObject> visited = new();
            Queue<DBObject> nodeQueue = new(rootObjects);
            // Nodes that start a level must be walked, not deferred again, so they are kept here
            // to skip the TLevel check.
            HashSet<DBObject> previousLevelNodes = rootObjects.ToHashSet();

            while (nodeQueue.Any())
            {
                var currentLevelQueue = new Queue<DBObject>();

                while (nodeQueue.Any())
                {
                    var subNode = nodeQueue.Dequeue();
                    if (subNode != null)
                    {
                        // This test comes before visited.Add, so a deferred node is not marked
                        // visited and can still be processed on its own level.
                        if (subNode is TLevel levelNode && !previousLevelNodes.Contains(subNode))
                        {
                            // Found a TLevel object so enqueue the object to process it later.
                            currentLevelQueue.Enqueue(levelNode);
                        }
                        else if (visited.Add(subNode))
                        {
                            if (subNode is TFind foundNode)
                            {
                                foundNodes.Add(foundNode);
                            }

                            foreach (var subNodeChild in subNode.GetChildren())
                            {
                                nodeQueue.Enqueue(subNodeChild);
                            }
                        }
                    }
                }

                // Depth is counted per level; a limit of 2 processes the roots' level and one
                // level of deferred nodes.
                if (++currentDepth < depthLimit && currentLevelQueue.Any())
                {
                    nodeQueue = currentLevelQueue;
                    previousLevelNodes = currentLevelQueue.ToHashSet();
                }
                else
                {
                    break;
                }
            }

            return foundNodes;
        }

        /// <summary>
        /// Splits the tree into levels at each Tile, so every level's T nodes come after those of
        /// the tiles above it. Levels with no T nodes are dropped, and a tile reached from several
        /// parents is processed only once.
        /// </summary>
        public static List<List<T>> GetTreeLevels<T>(IEnumerable<DBObject> rootNodes)
        {
            HashSet<DBObject> visited = new HashSet<DBObject>();
            Queue<DBObject> nodesQueue = new Queue<DBObject>(rootNodes);
            HashSet<DBObject> prevLevelNodes = rootNodes.ToHashSet();

            var levels = new List<List<T>>();

            while (nodesQueue.Any())
            {
                var foundNodes = new List<T>();
                var nextLevelQueue = new Queue<DBObject>();

                while (nodesQueue.Any())
                {
                    var node = nodesQueue.Dequeue();

                    if (node != null)
                    {
                        // An object should not be resolved until downloadable parents have been queued to download.
                        // If a resource tile is found on the same level of a tile, do not process it, put it in the nextLevelQueue.
                        if (node is Tile && !prevLevelNodes.Contains(node))
                        {
                            nextLevelQueue.Enqueue(node);
                        }
                        else if (visited.Add(node))
                        {
                            if (node is T foundNode)
                            {
                                foundNodes.Add(foundNode);
                            }

                            foreach (var subNodeChild in node.GetChildren())
                            {
                                nodesQueue.Enqueue(subNodeChild);
                            }
                        }
                    }
                }

                if (foundNodes.Count > 0)
                {
                    levels.Add(foundNodes);
                }

                // When nothing is deferred the outer loop ends because nodesQueue is already
                // empty.
                if (nextLevelQueue.Any())
                {
                    nodesQueue = nextLevelQueue;
                    prevLevelNodes = nextLevelQueue.ToHashSet();
                }
            }

            return levels;
        }

        public static List<List<T>> GetTreeLevels<T>(DBObject rootNode)
        {
            return GetTreeLevels<T>(rootNode.AsIEnumerable());
        }

        public static List<List<Resource>> GetDownloadLevels(IDownloadable rootObject)
        {
            // Roots that are not DBObject are silently dropped by OfType.
            return GetTreeLevels<Resource>(rootObject.AsIEnumerable().OfType<DBObject>());
        }

        public static List<List<Resource>> GetDownloadLevels(IEnumerable<IDownloadable> rootObjects)
        {
            return GetTreeLevels<Resource>(rootObjects.OfType<DBObject>());
        }


        public static List<Resource> GetDownloadPriorityList(IDownloadable rootObject, int depthLimit = 1)
        {
            return GetPriorityList<Resource, Tile>(rootObject.AsIEnumerable().OfType<DBObject>(), depthLimit);
        }

        public static List<Resource> GetDownloadPriorityList(IEnumerable<IDownloadable> rootObjects, int depthLimit = 1)
        {
            return GetPriorityList<Resource, Tile>(rootObjects.OfType<DBObject>(), depthLimit);
        }

    }
}

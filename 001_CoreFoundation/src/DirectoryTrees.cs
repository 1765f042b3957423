/*
 * Tracks files under a set of directories as a tree ordered by path prefix: a node whose path
 * starts with another's becomes its descendant. Each file sits only in the list of the deepest
 * node containing it, and ancestors give files up through TakeFile. Adding a node that encloses
 * existing ones moves them beneath it, and Break hands a node's files and children back to its
 * parent. Refresh rescans disk and diffs old lists against new ones, and file changes raise events
 * both on the node and on the owning tree.
 */
using CoreFoundation.Helpers;
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;

namespace CoreFoundation
{
    public class DirectoryTree
    {
        List<DirectoryNode> children = new List<DirectoryNode>();

        public event Action<DirectoryNode, string> FileAdded;

        public event Action<DirectoryNode, string> FileRemoved;


        public DirectoryNode Add(string name)
        {
            return Add(name, null);
        }

        /// <summary>
        /// A null cacheFileList makes the new node scan disk and raise FileAdded for each file. A
        /// given list is copied in as-is, with no events and no disk access.
        /// </summary>
        public DirectoryNode Add(string name, List<string> cacheFileList)
        {
            DirectoryNode node = null;
            // Each root is offered the path first, and a root returns null when the path is not
            // under it.
            for (int i = 0; i < children.Count; i++)
            {
                node = children[i].Add(name, cacheFileList);
                if (node != null)
                    return node;
            }

            node = DirectoryNode.MakeNode(this, null, name, cacheFileList);

            // Existing roots under the new path move beneath it. For example, with root /p/a/b
            // present, Add("/p/a") makes /p/a, which scans and reports b's files too. It then
            // takes /p/a/b as a child and reports those files removed from itself.
            for (int i = 0; i < children.Count; i++)
            {
                DirectoryNode child = children[i];
                if (node.Add(child) != child)
                    continue;

                children.Remove(child);
                i--;
            }
            children.Add(node);
            return node;

        }


        /// <summary>
        /// Only roots whose name is a prefix of the path are searched. An exact root match drops
        /// that root and its whole subtree, without Break and without file events.
        /// </summary>
        public bool Remove(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            for (int i = 0; i < children.Count; i++)
            {
                DirectoryNode child = children[i];
                if (!name.IStartsWith(child.Name))
                    continue;
                if (child.Name.IEquals(name))
                {
                    children.RemoveAt(i);
                    return true;
                }
                if (child.Remove(name))
                    return true;
            }
            return false;
        }

        public void Refresh()
        {
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Refresh();
            }
        }

        internal void TouchFileAdded(DirectoryNode node, string file)
        {
            if (FileAdded != null)
                FileAdded(node, file);
        }

        internal void TouchFileRemoved(DirectoryNode node, string file)
        {
            if (FileRemoved != null)
                FileRemoved(node, file);
        }

    }

    public class DirectoryNode
    {
        string name = string.Empty;
        DirectoryNode parent = null;
        DirectoryTree tree = null;
        protected List<DirectoryNode> children = new List<DirectoryNode>();
        List<string> fileList = new List<string>();

        public string Name { get { return name; } }

        public List<string> FileList
        {
            get { return fileList; }
        }

        public event Action<DirectoryNode, string> FileAdded;
        public event Action<DirectoryNode, string> FileRemoved;

        /// <summary>
        /// Private because nodes come from MakeNode, which fills the file list right after
        /// construction.
        /// </summary>
        private DirectoryNode(DirectoryTree tree, DirectoryNode parent, string name)
        {
            this.tree = tree;
            this.parent = parent;
            this.name = name;
        }

        internal static DirectoryNode MakeNode(DirectoryTree tree, DirectoryNode parent, string name, List<string> cacheFileList)
        {
            var node = new DirectoryNode(tree, parent, name);
            if (null == cacheFileList)
            {
                node.CollectFileList(true);
            }
            else
            {
                node.fileList.AddRange(cacheFileList);
            }
            return node;
        }

        public DirectoryNode Add(string name, List<string> cacheFileList)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // Returns null for paths outside this node, so callers can try the next sibling.
            if (!name.IStartsWith(this.name))
                return null;

            DirectoryNode node = null;
            for (int i = 0; i < children.Count; i++)
            {
                node = children[i].Add(name, cacheFileList);
                if (node != null)
                    return node;
            }

            // The new node scans disk, and each file it collects is taken out of this node or
            // whichever ancestor holds it.
            node = MakeNode(tree, this, name, cacheFileList);
            // Children that fall under the new node move beneath it, as the tree's roots do.
            for (int i = 0; i < children.Count; i++)
            {
                DirectoryNode child = children[i];
                if (node.Add(child) == child)
                    i--;
            }
            children.Add(node);
            return node;
        }

        /// <summary>
        /// Returns the attached node when it lands anywhere under this one, or null when it is this
        /// node or lies outside its path. Deeper children get the first chance, so the node
        /// attaches to its deepest enclosing node.
        /// </summary>
        public DirectoryNode Add(DirectoryNode node)
        {
            if (node == this)
                return null;

            if (!node.name.IStartsWith(name))
                return null;

            DirectoryNode child = null;
            for (int i = 0; i < children.Count; i++)
            {
                child = children[i].Add(node);
                if (child != null)
                    return child;
            }

            // Detaching from the old parent first keeps a node in only one children list.
            if (node.parent != null)
                node.parent.children.Remove(node);
            node.parent = this;

            children.Add(node);

            // The attached node's files are removed from this node or whichever ancestor holds
            // them, with FileRemoved events.
            for (int i = 0; i < node.fileList.Count; i++)
            {
                TakeFile(node.fileList[i], true);
            }

            return node;
        }

        /// <summary>
        /// Searches direct children for an exact name before descending, and detaches a match with
        /// Break, so its files and children go back to its parent. Returns false when nothing
        /// matches; this node itself is never removed here.
        /// </summary>
        public bool Remove(string name)
        {
            for (int i = 0; i < children.Count; i++)
            {
                DirectoryNode node = children[i];
                if (node.name.IEquals(name))
                {
                    node.Break();
                    return true;
                }
            }

            for (int i = 0; i < children.Count; i++)
            {
                DirectoryNode node = children[i];
                if (node.Remove(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rescans this node before its children, so each child's rescan takes its own files back
        /// out of this node's fresh list and every file stays in one node. Scans raise no events;
        /// the old and new lists are diffed instead. For example, previous {x, y} and new {y, z}
        /// raise FileAdded for z and FileRemoved for x.
        /// </summary>
        public void Refresh()
        {
            List<string> previousFiles = new List<string>();
            previousFiles.AddRange(fileList);
            fileList.Clear();
            // A folder deleted from disk holds no files, so all its files are reported removed.
            if (Directory.Exists(name))
                CollectFileList(false);

            for (int i = 0; i < children.Count; i++)
            {
                children[i].Refresh();
            }

            List<string> added = fileList.Except(previousFiles, IgnoreCaseComparer.Default).ToList();
            List<string> removed = previousFiles.Except(fileList, IgnoreCaseComparer.Default).ToList();
            for (int i = 0; i < added.Count; i++)
                TouchFileAdded(added[i]);
            for (int i = 0; i < removed.Count; i++)
                TouchFileRemoved(removed[i]);

        }

        /// <summary>
        /// A root node has no parent to return files to, so Break does nothing there.
        /// </summary>
        public void Break()
        {
            if (parent == null)
                return;

            for (int i = 0; i < fileList.Count; i++)
            {
                // GiveFile skips files the parent already lists and raises FileAdded for the rest.
                parent.GiveFile(fileList[i]);
            }
            parent.children.Remove(this);

            // Copied first because parent.Add moves each child out of this node's children list.
            // Reattached children may land under a sibling whose path encloses them.
            List<DirectoryNode> moved = new List<DirectoryNode>(children);
            for (int i = 0; i < moved.Count; i++)
                parent.Add(moved[i]);

            parent = null;
        }

        /// <summary>
        /// GetFiles with AllDirectories also returns files in the folders of child nodes, which
        /// those children then take back. It throws when the directory is missing, which is why
        /// Refresh checks Directory.Exists first.
        /// </summary>
        private void CollectFileList(bool hasEvent)
        {
            DirectoryInfo dir = new DirectoryInfo(name);
            FileInfo[] files = dir.GetFiles("*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];

                // Hidden files and Unity .meta files are never listed.
                if ((file.Attributes & FileAttributes.Hidden) != 0)
                    continue;
                if (file.Name.IEndsWith(".meta"))
                    continue;
                // Stored in AdjustPath form, and ancestors match and remove files by this exact
                // string.
                string f = file.FullName.AdjustPath();
                fileList.Add(f);
                if (parent != null)
                    parent.TakeFile(f, hasEvent);

                if (hasEvent)
                    TouchFileAdded(f);
            }
        }

        /// <summary>
        /// Walks up from this node until some list held the file, and returns false when no node on
        /// the way did.
        /// </summary>
        private bool TakeFile(string file, bool hasEvent)
        {
            if (fileList.Remove(file))
            {
                if (hasEvent)
                    TouchFileRemoved(file);
                return true;
            }
            else if (parent != null)
            {
                return parent.TakeFile(file, hasEvent);
            }
            return false;
        }

        private void GiveFile(string file)
        {
            if (!fileList.Contains(file))
            {
                fileList.Add(file);
                TouchFileAdded(file);
            }
        }

        /// <summary>
        /// Node handlers run before the tree's on addition; on removal the tree's handlers run
        /// first.
        /// </summary>
        private void TouchFileAdded(string file)
        {
            if (FileAdded != null)
                FileAdded(this, file);

            tree.TouchFileAdded(this, file);
        }

        private void TouchFileRemoved(string file)
        {
            tree.TouchFileRemoved(this, file);

            if (FileRemoved != null)
                FileRemoved(this, file);
        }

    }

    /// <summary>
    /// Hashing must agree with IEquals so that Enumerable.Except in Refresh matches entries.
    /// </summary>
    public class IgnoreCaseComparer : IEqualityComparer<string>
    {
        public static IgnoreCaseComparer Default = new IgnoreCaseComparer();

        public bool Equals(string x, string y)
        {
            return x.IEquals(y);
        }

        public int GetHashCode(string obj)
        {
            return obj.LowerHashCode();
        }
    }


}

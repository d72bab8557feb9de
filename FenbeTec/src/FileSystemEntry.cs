/*
 * Builds folder and file entries from browse-response XML nodes. The base reads the numeric id
 * child and Base64-decodes the display child as the name. Folder takes its size from treesize and
 * File from size. A missing child makes SelectSingleNode return null and the constructor throw.
 */
using System;
using System.Xml;

namespace FenbeTec
{
  public class FileSystemEntry
  {
    public string name;
    public long ID;
    public int size;
    public FileSystemEntry(XmlNode node)
    {
      string strID = node.SelectSingleNode("id").InnerText;
      this.ID = Convert.ToInt64(strID);
      this.name = Base64.Decode(node.SelectSingleNode("display").InnerText);
    }

    public override string ToString()
    {
      return (name + " | " + ID + " (" + size + " bytes)");
    }
  }

  public class Folder : FileSystemEntry
  {
    public Folder(XmlNode node)
      : base(node)
    {
      this.size = Convert.ToInt32(node.SelectSingleNode("treesize").InnerText);
    }
  }

  public class File : FileSystemEntry
  {
    public File(XmlNode node)
      : base(node)
    {
      this.size = Convert.ToInt32(node.SelectSingleNode("size").InnerText);
    }
  }
}

/*
 * Defines an end-of-input exception and a character buffer: Add appends to a StringBuilder, Reset
 * empties it by zeroing its length, and HasData tells whether any characters are held.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TelbelorXmlParse
{
  public class EOFException : Exception
  {
    public EOFException() : base() { }
  }

  public class Buffer
  {
    public StringBuilder m_buffer = new StringBuilder();
    public Buffer() { }
    public void Reset()
    {
      m_buffer.Length = 0;
    }
    public void Add(char data)
    {
      m_buffer.Append(data);
    }
    public bool HasData()
    {
      return m_buffer.Length != 0;
    }
  }
}

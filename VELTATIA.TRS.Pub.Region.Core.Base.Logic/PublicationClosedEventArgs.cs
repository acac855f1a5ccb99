/*
 * Event data that holds the publication passed at construction and returns it through the
 * read-only Publication property, which gives back whatever was passed, null included.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
  public class PublicationClosedEventArgs : EventArgs, IPublicationClosedEventArgs
  {
    private IPublication _publication = null;

    public PublicationClosedEventArgs(IPublication pub)
    {
      _publication = pub;
    }

    public IPublication Publication
    {
      get { return _publication; }
    }
  }
}

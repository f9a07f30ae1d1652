/*
 * Builds a bindable comment object from a dynamic payload. The constructor passes the payload to
 * SetData, which copies the id, author, message and creation time when each is present and not
 * blank. The author is looked up through FacebookAccount.Collector.GetOrCreate. Every property
 * setter raises PropertyChanged only when the value actually differs.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace TalraNia.Social
{
  public class FacebookComment: INotifyPropertyChanged 
  {
    #region события
    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(string info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }
    #endregion

    #region свойства
    private string _Message = string.Empty;
    public string Message
    {
      get { return _Message; }
      set
      {
        if (value != _Message)
        {
          _Message = value;
          NotifyPropertyChanged("Message");
        }
      }
    }
    public string Id;
    private Account _From;
    public Account From
    {
      get { return _From; }
      set
      {
        if (value != _From)
        {
          _From = value;
          NotifyPropertyChanged("From");
        }
      }
    }
    private DateTime _TimeCreate = DateTime.MinValue;
    public DateTime TimeCreate
    {
      get { return _TimeCreate; }
      set
      {
        if (value != _TimeCreate)
        {
          _TimeCreate = value;
          NotifyPropertyChanged("TimeCreate");
        }
      }
    }


    #endregion

    public FacebookComment(dynamic data)
    {
      SetData(data);
    }

    private void SetData(dynamic data)
    {
      // Missing or blank fields keep their defaults: Id stays null, Message stays empty and
      // TimeCreate stays DateTime.MinValue.
      if (data.id != null && string.IsNullOrWhiteSpace(data.id) == false)
        Id = data.id;

      FacebookAccount account;
      if (data.from != null && string.IsNullOrWhiteSpace(data.from.id) == false)
      {
        account = null;
        // DisplayName is written only when GetOrCreate returns true, yet From is assigned either
        // way, so it may hold whatever account the call produced.
        if (FacebookAccount.Collector.GetOrCreate(data.from.id, out account) == true)
          account.DisplayName = data.from.name;
        this.From = account;
      }

      if (data.message != null && string.IsNullOrWhiteSpace(data.message) == false)
        Message = data.message;
      if (data.created_time != null && string.IsNullOrWhiteSpace(data.created_time) == false)
        this.TimeCreate = DateTime.Parse(data.created_time);
    }
  }
}

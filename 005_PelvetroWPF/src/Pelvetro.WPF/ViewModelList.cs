using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Pelvetro.VisualDisplay;
using System.Windows.Controls;
using System.Collections.ObjectModel;
namespace Pelvetro.WPF;

/// <summary>
/// A little odd class.  It keeps a running ViewModel and Content list, wraps up the adding of new ViewModels
/// and contents and just keeps them in sync.  It could have been implemented by putting the mechanism in the ContentManager
/// </summary>
/// <typeparam name="V"></typeparam>
/// <typeparam name="C"></typeparam>
public class ViewModelList<V, C> :IEnumerable<C> where V: ViewModelBase where C:ContentBase
{
    private readonly List<C> contentList;
    public ObservableCollection<V> Items { get; }
    public int Count => contentList.Count;

    public ViewModelList()
    {
        contentList = new List<C>();
        Items = new ObservableCollection<V>();
    }

    public ViewModelList(ViewModelList<V, C> list)
    {
        contentList = new List<C>();
        Items = new ObservableCollection<V>();
        foreach (var next in list)
        {
            this.Add(next);
        }
    }

    public void Shutdown()
    {
        foreach (var next in contentList)
        {
            next.Shutdown();
        }
        this.Clear();
    }


    public void Clear()
    {
        Items.Clear();
        contentList.Clear();
    }

    public void Add(C item)
    {
        if (item.ViewModel == null)
        {
            throw new Exception("ViewModel is null");
        }

        contentList.Add(item);
        Items.Add((V)item.ViewModel);
    }

    public bool Remove(C item)
    {
        Items.Remove((V)item.ViewModel);
        return contentList.Remove(item);
    }

    public void RemoveAt(int index)
    {
        Items.RemoveAt(index);
        contentList.RemoveAt(index);
    }

    public IEnumerator<C> GetEnumerator()
    {
        return contentList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int IndexOf(C item)
    {
        return contentList.IndexOf(item);
    }

    public void Insert(int index, C item)
    {
        if (item.ViewModel == null)
        {
            throw new Exception("ViewModel is null");
        }

        contentList.Insert(index, item);
        Items.Insert(index, (V)item.ViewModel);
    }

    public C this[int index] => contentList[index];
}

// Stand-in for the EltaTo.Media.Generic library: ranked genre, category and participant entries of a media item.
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace EltaTo.Media.Generic
{
    public class GenreInSomething
    {
        public int Rank { get; set; }
        public string Name { get; set; }

        public GenreInSomething(int rank, string name)
        {
            Rank = rank;
            Name = name;
        }
    }

    public class CategoryInSomething
    {
        public int Rank { get; set; }
        public string Name { get; set; }

        public CategoryInSomething(int rank, string name)
        {
            Rank = rank;
            Name = name;
        }
    }

    /// <summary>
    /// Notifies changes, because its Kind is edited in a bound list.
    /// </summary>
    public class ParticipantInSomething : INotifyPropertyChanged
    {
        public int Rank { get; set; }
        public ParticipantKind Kind { get; set; }
        public Participant Part { get; set; }

        public ParticipantInSomething(int rank, ParticipantKind kind, string name)
        {
            Rank = rank;
            Kind = kind;
            Part = new Participant(name);
        }

        [JsonConstructor]
        private ParticipantInSomething()
        {
        }

        private readonly object _eventLocker = new object();
        private PropertyChangedEventHandler _propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { lock (_eventLocker) _propertyChanged += value; }
            // Removing null detaches every handler at once.
            remove { lock (_eventLocker) { if (value == null) _propertyChanged = null; else _propertyChanged -= value; } }
        }

        public void TriggerPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler; lock (_eventLocker) handler = _propertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

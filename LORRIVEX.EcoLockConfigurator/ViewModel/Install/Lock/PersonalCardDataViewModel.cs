using System.Collections.ObjectModel;
using System.Windows;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Install.Lock;

/// <summary>
/// The personal locker cards read from a lock for a one-to-one copy; the deck is written to the
/// next lock together with the configuration.
/// </summary>
public class PersonalCardDataViewModel : ViewModelBase
{
    private bool _showPersonalCardsView;

    /// <summary>
    /// The deck passed to the lock service on write; null while no cards were read.
    /// </summary>
    public PersonalLockerCardsDeck _cardsDeck;

    public ObservableCollection<PersonalLockerCard> Cards { get; } = new();

    public bool ShowPersonalCardsView
    {
        get => _showPersonalCardsView;
        set
        {
            if (_showPersonalCardsView != value)
            {
                _showPersonalCardsView = value;
                OnPropertyChanged();
            }
        }
    }

    public PersonalCardDataViewModel(PersonalLockerCardsDeck cardsDeck)
    {
        SetNewCards(cardsDeck);
    }

    public void SetNewCards(PersonalLockerCardsDeck cardsDeck)
    {
        _cardsDeck = cardsDeck;
        Cards.Clear();
        cardsDeck?.cards.ForEach(Cards.Add);
    }

    /// <summary>
    /// Empties the deck, so none of its cards can be written to another lock. Also called from
    /// lock change events off the UI thread, so the bound list is cleared on the UI thread.
    /// </summary>
    public void DeleteAllCards()
    {
        _cardsDeck?.cards.Clear();
        Application.Current.Dispatcher.Invoke(Cards.Clear);
    }
}

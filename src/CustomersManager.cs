using System.Collections.Generic;

/// <summary>
/// The goal customers of a level, told together about the moves left.
/// </summary>
public class CustomersManager
{
    private List<CartoonCustomerView> _customers;

    public CustomersManager(List<CartoonCustomerView> customers)
    {
        _customers = customers;
    }

    /// <summary>
    /// Customers whose goal got complete show it as soon as the moves change.
    /// </summary>
    public void OnMovesChanged(int moves)
    {
        for (int i = 0; i < _customers.Count; i++)
        {
            if (_customers[i] != null) _customers[i].Refresh();
        }
    }
}

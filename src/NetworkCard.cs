/*
 * A Netcode-serializable suit-and-rank pair, so cards can be sent over the network; equality and
 * hashing use both fields, so two instances describing the same card compare equal.
 */
using System;
using Unity.Netcode;

public struct NetworkCard : INetworkSerializable, IEquatable<NetworkCard> {
    public Card.Color color;
    public Card.Value value;
    
    /// <summary>
    /// Suit is written before rank, and reading uses the same order, so both sides must share this
    /// layout.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter {
        serializer.SerializeValue(ref color);
        serializer.SerializeValue(ref value);
    }
    
    public bool Equals(NetworkCard other) {
        return color == other.color && value == other.value;
    }

    public override bool Equals(object obj) {
        return obj is NetworkCard other && Equals(other);
    }

    public override int GetHashCode() {
        return HashCode.Combine((int)color, (int)value);
    }
}

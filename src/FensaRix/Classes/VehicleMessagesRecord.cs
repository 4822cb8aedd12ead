/*
 * Holds byte messages in a fixed ring of preallocated records. Push copies data into the record at
 * the head, Pop copies the record at the tail into the caller's array, and both advance and wrap
 * their index. Each record owns a fixed-size byte array plus a used size, so stored data is cut to
 * that capacity and reads are cut to the destination length. A push that fills the ring drops the
 * oldest message and returns false.
 */
using System;

namespace FensaRix.Classes
{
	public class VehicleMessageRingBuffer
	{
		/// <summary>
		/// Head is the next slot to write and tail the oldest unread one. Equal indices mean empty,
		/// so the ring holds at most its length minus one messages, which is 127 with 128 slots.
		/// </summary>
		private int prvHead;
		private int prvTail;
		private int prvCount;
		private VehicleMessageRecord[] prvBuffer;

		public VehicleMessageRingBuffer()
		{
			int i;
			this.prvBuffer = new VehicleMessageRecord[128];
			for (i = 0; i < this.prvBuffer.Length; i++)
			{
				this.prvBuffer[i] = new VehicleMessageRecord();
			}
		}

		/// <summary>
		/// pElementSize sets each record's capacity. A value below 1 falls back to 256 bytes.
		/// </summary>
		public VehicleMessageRingBuffer(int pElementSize)
		{
            int i;
            this.prvBuffer = new VehicleMessageRecord[128];
			for (i = 0; i < this.prvBuffer.Length; i++)
			{
				this.prvBuffer[i] = new VehicleMessageRecord(pElementSize);
			}
		}

		/// <summary>
		/// A pElements value below 1 falls back to 128 slots.
		/// </summary>
		public VehicleMessageRingBuffer(int pElements, int pElementSize)
		{
			int i;
			if (pElements < 1) {
				this.prvBuffer = new VehicleMessageRecord[128];
			} else {
				this.prvBuffer = new VehicleMessageRecord[pElements];
			}
			for (i = 0; i < this.prvBuffer.Length; i++) {
				this.prvBuffer[i] = new VehicleMessageRecord(pElementSize);
			}
		}

		public int Count
		{
			get
			{
				return this.prvCount;
			}
		}

		public bool Push(byte[] pData)
		{
			return Push(pData, pData.Length);
		}

		public bool Push(byte[] pData, int pSize)
		{
			if (pData == null) {
				return false;
			}
			if (pSize < 1) {
				return false;
			}
			this.prvBuffer[this.prvHead].SetData(pData, pSize);
			this.prvHead++;
			if (this.prvHead >= this.prvBuffer.Length)
			{
				this.prvHead = 0;
			}
			this.prvCount++;
			// Head reaching tail means the ring was full. The oldest message is discarded by
			// moving tail, Count stays the same, and false signals the loss even though pData was
			// stored.
			if (this.prvHead == this.prvTail)
			{
				this.prvTail++;
				if (this.prvTail >= this.prvBuffer.Length)
				{
					this.prvTail = 0;
				}
				this.prvCount--;
				return false;
			}
			return true;
		}

		public bool Pop(byte[] pData)
		{
			int pSize = 0;
			return Pop(pData, ref pSize);
		}

		/// <summary>
		/// pSize receives the stored size, which can exceed what fits in pData.
		/// </summary>
		public bool Pop(byte[] pData, ref int pSize)
		{
			if (this.prvTail == this.prvHead) {
				return false;
			}
			pSize = this.prvBuffer[this.prvTail].Size;
			this.prvBuffer[this.prvTail].GetData(pData);
			this.prvTail += 1;
			if (this.prvTail >= this.prvBuffer.Length) {
				this.prvTail = 0;
			}
			this.prvCount--;
			return true;
		}
	}

	public class VehicleMessageRecord
	{
		private int prvSize;
		private byte[] prvData;

		public VehicleMessageRecord()
		{
			this.prvData = new byte[256];
		}

		public VehicleMessageRecord(int pMaxSize)
		{
			if (pMaxSize < 1) {
				this.prvData = new byte[256];
			} else {
				this.prvData = new byte[pMaxSize];
			}
		}

		public byte[] Data
		{
			get
			{
				return this.prvData;
			}
			set
			{
				if (value == null) {
					this.prvData.Initialize();
					this.prvSize = 0;
					return;
				}
				SetData(value, value.Length);
			}
		}

		public int Size
		{
			get
			{
				return this.prvSize;
			}
		}

		public void SetData(byte[] pData, int pSize)
		{
			if (pSize < 1) {
				this.prvData.Initialize();
				this.prvSize = 0;
				return;
			}
			if (pData == null) {
				this.prvData.Initialize();
				this.prvSize = 0;
				return;
			}
			// Data longer than the capacity is cut to it. For example, 300 bytes into a 256-byte
			// record keeps the first 256, and Size becomes 256.
			if (pSize > this.prvData.Length) {
				Array.Copy(pData, this.prvData, this.prvData.Length);
				this.prvSize = this.prvData.Length;
				return;
			}
			Array.Copy(pData, this.prvData, pSize);
			this.prvSize = pSize;
		}

		public void GetData(byte[] pDest)
		{
			if (pDest == null) {
				return;
			}
			if (this.prvSize < 1) {
				pDest.Initialize();
				return;
			}
			// Copies min(Size, pDest.Length) bytes. Bytes of pDest past that point keep their
			// values.
			if (pDest.Length > this.prvSize) {
				Array.Copy(this.prvData, pDest, this.prvSize);
			} else {
				Array.Copy(this.prvData, pDest, pDest.Length);
			}
		}
	}
}

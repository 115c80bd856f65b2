using System;
using System.Threading;

namespace SolnoRel
{
    /// <summary>
    /// Обмен сообщениями со считывателем через последовательный порт
    /// Packet exchange with the reader over its serial port.
    /// A frame: 0x55, dest, source, type, size (uint16), sequence (uint16), content[size], checksum
    /// (the sum of every byte from dest to the end of the content, modulo 256).
    /// </summary>
    public class communication
    {
        /// <summary>
        /// Начальный байт кадра
        /// The frame's start byte.
        /// </summary>
        public const byte START_BYTE=0x55;

        device readerPort=null;
        ushort sequence=0;

        /// <summary>
        /// Установить порт считывателя
        /// Set the reader port.
        /// </summary>
        public void setReaderPort(device port)
        {
            readerPort=port;
        }
        /// <summary>
        /// Закрыть и освободить порт считывателя
        /// Close and forget the reader port.
        /// </summary>
        public void freeReaderPort()
        {
            if (readerPort != null)
                readerPort.close();
            readerPort=null;
        }
        /// <summary>
        /// Отправить запрос и принять ответ
        /// Send a request and receive its reply.
        /// </summary>
        /// <param name="request">Запрос; его номер присваивается здесь
        /// The request; it is numbered here.</param>
        /// <param name="reply">Буфер для ответа
        /// Buffer for the reply.</param>
        /// <param name="timeoutMs">Время ожидания ответа, мс
        /// Time to wait for the reply, ms.</param>
        public void exchangePacket(packet request, packet reply, int timeoutMs)
        {
            if (readerPort == null)
                throw new errorNOPORT();
            readerPort.flush();
            readerPort.synchronize();
            request.sequence=++sequence;
            sendPacket(request);
            receivePacket(reply, timeoutMs);
            if (reply.type != request.type)
                throw new errorBADTYPE();
        }
        /// <summary>
        /// Записать кадр в порт
        /// Write a frame to the port.
        /// </summary>
        public void sendPacket(packet pkt)
        {
            byte[] header={ START_BYTE, pkt.dest, pkt.source, pkt.type,
                (byte)pkt.size, (byte)(pkt.size >> 8), (byte)pkt.sequence, (byte)(pkt.sequence >> 8) };
            byte sum=0;
            for (int i=0; i < header.Length; i++)
            {
                put(header[i]);
                if (i > 0)
                    sum+=header[i];
            }
            for (int i=0; i < pkt.size; i++)
            {
                put(pkt.content[i]);
                sum+=pkt.content[i];
            }
            put(sum);
        }
        void put(byte b)
        {
            if (!readerPort.putByte(b))
                throw new errorTIMEOUT();
        }
        /// <summary>
        /// Принять кадр из порта; байты до начального пропускаются
        /// Read a frame from the port, skipping bytes before the start byte.
        /// </summary>
        public void receivePacket(packet pkt, int timeoutMs)
        {
            int start=Environment.TickCount;
            while (get(start, timeoutMs) != START_BYTE)
                ;
            byte[] header=new byte[7];
            byte sum=0;
            for (int i=0; i < header.Length; i++)
            {
                header[i]=get(start, timeoutMs);
                sum+=header[i];
            }
            ushort size=BitConverter.ToUInt16(header, 3);
            if (size > packet.MAX_CONTENT_SIZE)
                throw new errorFORMAT();
            for (int i=0; i < size; i++)
            {
                pkt.content[i]=get(start, timeoutMs);
                sum+=pkt.content[i];
            }
            if (get(start, timeoutMs) != sum)
                throw new errorFORMAT();
            pkt.dest=header[0];
            pkt.source=header[1];
            pkt.type=header[2];
            pkt.size=size;
            pkt.sequence=BitConverter.ToUInt16(header, 5);
        }
        // Poll the port for a byte until the time from start is up.
        byte get(int start, int timeoutMs)
        {
            byte b=0;
            while (!readerPort.getByte(ref b))
            {
                if (Environment.TickCount - start > timeoutMs)
                    throw new errorTIMEOUT();
                Thread.Sleep(1);
            }
            return b;
        }
    }
}

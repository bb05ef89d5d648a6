/*
 * Provides the random 64-bit values that are XORed together into board keys. Initialize reads 200
 * numbers from a file under Application.persistentDataPath, first writing them from a fixed-seed
 * System.Random if the file is missing, and hands them out in a fixed order, so the file and that
 * order together decide every key. CalculateZobristKey builds a key from scratch with the same
 * terms that Board updates incrementally.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;

namespace SytaNor
{
    public static class ZobristHashing
    {
        private const int seed = 1352009127;
        private static System.Random prng = new System.Random(seed);

        public static ulong[,] pieceArray = new ulong[2, 81];
        public static ulong[,] tileArray = new ulong[3, 9];
        public static ulong[] currentTile = new ulong[10];
        public static ulong whiteToMove;

        private static void WriteRandomNumbers()
        {
            string path = Application.persistentDataPath + "/Zobrist/" + "Isohelz2" + ".txt";

            prng = new System.Random(seed);
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            string numbers = "";
            int total = 200;
            for (int i = 0; i < total; i++)
            {
                numbers += RandomUnsigned64BitNumber().ToString();
                if(i != total - 1)
                    numbers += ",";
            }

            StreamWriter streamWriter = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
            streamWriter.Write(numbers);
            streamWriter.Close();
        }

        private static Queue<ulong> ReadRandomNumbers()
        {
            string path = Application.persistentDataPath + "/Zobrist/" + "Isohelz2" + ".txt";

            if(!File.Exists(path))
            {
                Debug.Log("Create");
                WriteRandomNumbers();
            }

            Queue<ulong> numbers = new Queue<ulong>();

            StreamReader streamReader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            string input = streamReader.ReadToEnd();
            streamReader.Close();

            foreach (string numberText in input.Split(','))
            {
                numbers.Enqueue(ulong.Parse(numberText));
            }

            return numbers;
        }

        /// <summary>
        /// Takes exactly the 200 values written: 162 for pieces, 27 for tile results, 10 for
        /// sent-to tiles and 1 for the side to move. A shorter file makes Dequeue throw.
        /// </summary>
        public static void Initialize()
        {
            Queue<ulong> numbers = ReadRandomNumbers();

            for (int i = 0; i < 81; i++)
            {
                pieceArray[0, i] = numbers.Dequeue();
                pieceArray[1, i] = numbers.Dequeue();
            }

            for (int i = 0; i < 9; i++)
            {
                tileArray[0, i] = numbers.Dequeue();
                tileArray[1, i] = numbers.Dequeue();
                tileArray[2, i] = numbers.Dequeue();
            }

            for (int i = 0; i < 10; i++)
            {
                currentTile[i] = numbers.Dequeue();
            }

            whiteToMove = numbers.Dequeue();
        }

        /// <summary>
        /// A decided tile contributes only tileArray[result % 3] (Drawn row 0, White 1, Black 2)
        /// and none of its pieces. Each piece on an open tile XORs in pieceArray[colour - 1, tile *
        /// 9 + cell]. Then the sent-to tile is XORed in, and whiteToMove when White is to move.
        /// </summary>
        public static ulong CalculateZobristKey(Board board)
        {
            ulong key = 0;

            for (int i = 0; i < 9; i++)
            {
                if (board.wonTile[i] != GameState.None)
                {
                    int wonIndex = (int)board.wonTile[i] % 3;
                    key ^= tileArray[wonIndex, i];
                    continue;
                }

                for (int j = 0; j < 9; j++)
                {
                    if (board.pieces[i, j] != GameState.None)
                    {
                        int pieceIndex = (int)board.pieces[i, j];
                        key ^= pieceArray[pieceIndex - 1, i * 9 + j];
                    }
                }
            }

            key ^= currentTile[board.currentTile];

            if (board.isPlayerWhite)
                key ^= whiteToMove;

            return key;
        }

        /// <summary>
        /// Reads eight random bytes as one ulong in the machine's byte order.
        /// </summary>
        private static ulong RandomUnsigned64BitNumber()
        {
            byte[] buffer = new byte[8];
            prng.NextBytes(buffer);
            return BitConverter.ToUInt64(buffer, 0);
        }
    }
}
